/*
 * Exposes the getters of a Java object as managed members and lets Java reach managed overrides of
 * them. Each getter has four parts: a cached delegate field, a handler that builds that delegate
 * on first request, a static n_ callback that Java invokes through the registered native method,
 * and the managed member. The managed member calls the Java method by its name-and-signature key
 * through the shared _members table. Outbound calls convert the returned JNI reference to a
 * managed value. Inbound callbacks look up the managed wrapper of the Java object, read its member
 * and convert the result back for Java.
 */
using System;
using Android.Runtime;

namespace Com.Obvetra.Digital.Mobilesdk {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.obvetra.digital.mobilesdk']/class[@name='BannerData']"
	[global::Android.Runtime.Register ("com/obvetra/digital/mobilesdk/BannerData", DoNotGenerateAcw=true)]
	public class BannerData : global::Java.Lang.Object, global::Java.IO.ISerializable {
		/// <summary>
		/// Holds the Java class name and managed type for the whole class. Every member below
		/// resolves its Java method through InstanceMethods here using its __id key, so each key
		/// must match the Java method name and JNI signature exactly or the lookup fails.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/obvetra/digital/mobilesdk/BannerData", typeof (BannerData));

		/// <summary>
		/// Returns the JNI handle of the Java class held by _members; the new modifier hides the
		/// inherited class_ref so references to class_ref inside this type get this class.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}


		/// <summary>
		/// One delegate per Java callback, each null until its Get...Handler first runs; the static
		/// field then keeps it reachable and returns it on later requests.
		/// </summary>
		static Delegate cb_getAcceptButtonBackgroundColor;
		static Delegate cb_getAcceptButtonText;
		static Delegate cb_getAcceptButtonTextColor;
		static Delegate cb_getBackgroundColor;
		static Delegate cb_getCloseButtonColor;
		static Delegate cb_getFont;
		static Delegate cb_getHandleTextColor;
		static Delegate cb_getInvitationBody;
		static Delegate cb_getInvitationTimeout;
		static Delegate cb_getInvitationTitle;
		static Delegate cb_isBannerV2;
		static Delegate cb_isButtonsDisplay;
		static Delegate cb_isPartial;
		static Delegate cb_isSticky;
		static Delegate cb_getPosition;
		static Delegate cb_getTextColor;
		static Delegate cb_toJsonString;
		
		/// <summary>
		/// Gives the base Java.Lang.Object the member table for this exact class, so its calls
		/// resolve against BannerData rather than a base Java class.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Reports this binding's Java class, and below its managed type, so the runtime can
		/// compare them with an instance's actual type and tell a plain wrapper from a managed
		/// subclass.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java instance: javaReference is the JNI handle
		/// and transfer says whether this wrapper takes over that reference. No public constructor
		/// is declared here, so instances are wrapped from Java objects rather than built in
		/// managed code.
		/// </summary>
		protected BannerData (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Named by the Register attribute on AcceptButtonBackgroundColor. It builds the
		/// Java-callable delegate over n_GetAcceptButtonBackgroundColor when first asked, then
		/// returns the cached one. The Func shape is JNI environment, Java this, and the returned
		/// string reference.
		/// </summary>
		static Delegate GetGetAcceptButtonBackgroundColorHandler ()
		{
			if (cb_getAcceptButtonBackgroundColor == null)
				cb_getAcceptButtonBackgroundColor = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAcceptButtonBackgroundColor);
			return cb_getAcceptButtonBackgroundColor;
		}

		/// <summary>
		/// Runs when Java calls getAcceptButtonBackgroundColor and the call is routed to managed
		/// code. DoNotTransfer leaves the caller's reference untouched. The managed property,
		/// possibly an override, supplies the text, and NewString turns it into a new Java string
		/// reference returned to Java.
		/// </summary>
		static IntPtr n_GetAcceptButtonBackgroundColor (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).AcceptButtonBackgroundColor);
		}

		/// <summary>
		/// Protected, so only this class and subclasses can read it. It calls the Java getter
		/// virtually with no arguments. The result is a local reference that GetString converts
		/// and, through TransferLocalRef, releases, so repeated reads do not accumulate local
		/// references.
		/// </summary>
		protected virtual unsafe string AcceptButtonBackgroundColor
		{
			// The third argument names the handler above; the runtime uses it to hook a managed
			// override to the Java method, so it must match that handler's name exactly.
			[global::Android.Runtime.Register ("getAcceptButtonBackgroundColor", "()Ljava/lang/String;", "GetGetAcceptButtonBackgroundColorHandler")]
			get {
				const string __id = "getAcceptButtonBackgroundColor.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Same lazy caching as the previous handler, kept in cb_getAcceptButtonText.
		/// </summary>
		static Delegate GetGetAcceptButtonTextHandler ()
		{
			if (cb_getAcceptButtonText == null)
				cb_getAcceptButtonText = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAcceptButtonText);
			return cb_getAcceptButtonText;
		}

		static IntPtr n_GetAcceptButtonText (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).AcceptButtonText);
		}

		/// <summary>
		/// Reads the Java string through the same call, convert and release steps.
		/// </summary>
		protected virtual unsafe string AcceptButtonText
		{
			[global::Android.Runtime.Register ("getAcceptButtonText", "()Ljava/lang/String;", "GetGetAcceptButtonTextHandler")]
			get {
				const string __id = "getAcceptButtonText.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Each handler fills only its own cb_ field; pointing two handlers at one field would make
		/// them return the same callback.
		/// </summary>
		static Delegate GetGetAcceptButtonTextColorHandler ()
		{
			if (cb_getAcceptButtonTextColor == null)
				cb_getAcceptButtonTextColor = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAcceptButtonTextColor);
			return cb_getAcceptButtonTextColor;
		}

		static IntPtr n_GetAcceptButtonTextColor (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).AcceptButtonTextColor);
		}

		protected virtual unsafe string AcceptButtonTextColor
		{
			[global::Android.Runtime.Register ("getAcceptButtonTextColor", "()Ljava/lang/String;", "GetGetAcceptButtonTextColorHandler")]
			get {
				const string __id = "getAcceptButtonTextColor.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// BackgroundColor, CloseButtonColor, Font, HandleTextColor, InvitationBody,
		/// InvitationTitle and TextColor repeat the string pattern of AcceptButtonBackgroundColor,
		/// with only the Java name changed.
		/// </summary>
		static Delegate GetGetBackgroundColorHandler ()
		{
			if (cb_getBackgroundColor == null)
				cb_getBackgroundColor = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetBackgroundColor);
			return cb_getBackgroundColor;
		}

		static IntPtr n_GetBackgroundColor (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).BackgroundColor);
		}

		/// <summary>
		/// The value comes back as a plain string with no parsing here, so its format is whatever
		/// the Java object returns.
		/// </summary>
		protected virtual unsafe string BackgroundColor
		{
			[global::Android.Runtime.Register ("getBackgroundColor", "()Ljava/lang/String;", "GetGetBackgroundColorHandler")]
			get {
				const string __id = "getBackgroundColor.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetCloseButtonColorHandler ()
		{
			if (cb_getCloseButtonColor == null)
				cb_getCloseButtonColor = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCloseButtonColor);
			return cb_getCloseButtonColor;
		}

		static IntPtr n_GetCloseButtonColor (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).CloseButtonColor);
		}

		protected virtual unsafe string CloseButtonColor
		{
			[global::Android.Runtime.Register ("getCloseButtonColor", "()Ljava/lang/String;", "GetGetCloseButtonColorHandler")]
			get {
				const string __id = "getCloseButtonColor.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Font is passed through as a string too; nothing here loads or checks it.
		/// </summary>
		static Delegate GetGetFontHandler ()
		{
			if (cb_getFont == null)
				cb_getFont = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetFont);
			return cb_getFont;
		}

		static IntPtr n_GetFont (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).Font);
		}

		protected virtual unsafe string Font
		{
			[global::Android.Runtime.Register ("getFont", "()Ljava/lang/String;", "GetGetFontHandler")]
			get {
				const string __id = "getFont.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetHandleTextColorHandler ()
		{
			if (cb_getHandleTextColor == null)
				cb_getHandleTextColor = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetHandleTextColor);
			return cb_getHandleTextColor;
		}

		static IntPtr n_GetHandleTextColor (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).HandleTextColor);
		}

		protected virtual unsafe string HandleTextColor
		{
			[global::Android.Runtime.Register ("getHandleTextColor", "()Ljava/lang/String;", "GetGetHandleTextColorHandler")]
			get {
				const string __id = "getHandleTextColor.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetInvitationBodyHandler ()
		{
			if (cb_getInvitationBody == null)
				cb_getInvitationBody = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetInvitationBody);
			return cb_getInvitationBody;
		}

		static IntPtr n_GetInvitationBody (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).InvitationBody);
		}

		protected virtual unsafe string InvitationBody
		{
			[global::Android.Runtime.Register ("getInvitationBody", "()Ljava/lang/String;", "GetGetInvitationBodyHandler")]
			get {
				const string __id = "getInvitationBody.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// The only handler whose callback returns an object reference that is not a string.
		/// </summary>
		static Delegate GetGetInvitationTimeoutHandler ()
		{
			if (cb_getInvitationTimeout == null)
				cb_getInvitationTimeout = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetInvitationTimeout);
			return cb_getInvitationTimeout;
		}

		/// <summary>
		/// Uses ToLocalJniHandle rather than NewString because the managed value is already a Java
		/// Long wrapper, and returns a local reference to that object for Java.
		/// </summary>
		static IntPtr n_GetInvitationTimeout (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.ToLocalJniHandle (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).InvitationTimeout);
		}

		/// <summary>
		/// Typed as the boxed java.lang.Long rather than a primitive, so the Java getter's result
		/// is an object reference, not a plain number. GetObject wraps the returned reference, and
		/// TransferLocalRef releases the local one.
		/// </summary>
		protected virtual unsafe global::Java.Lang.Long InvitationTimeout
		{
			[global::Android.Runtime.Register ("getInvitationTimeout", "()Ljava/lang/Long;", "GetGetInvitationTimeoutHandler")]
			get {
				const string __id = "getInvitationTimeout.()Ljava/lang/Long;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Long> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetInvitationTitleHandler ()
		{
			if (cb_getInvitationTitle == null)
				cb_getInvitationTitle = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetInvitationTitle);
			return cb_getInvitationTitle;
		}

		static IntPtr n_GetInvitationTitle (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).InvitationTitle);
		}

		protected virtual unsafe string InvitationTitle
		{
			[global::Android.Runtime.Register ("getInvitationTitle", "()Ljava/lang/String;", "GetGetInvitationTitleHandler")]
			get {
				const string __id = "getInvitationTitle.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Boolean handlers use Func&lt;IntPtr, IntPtr, bool&gt; because JNI passes the boolean
		/// back directly, with no reference to create.
		/// </summary>
		static Delegate GetIsBannerV2Handler ()
		{
			if (cb_isBannerV2 == null)
				cb_isBannerV2 = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsBannerV2);
			return cb_isBannerV2;
		}

		/// <summary>
		/// Returns the managed flag unchanged; a primitive needs no NewString or handle conversion.
		/// </summary>
		static bool n_IsBannerV2 (IntPtr jnienv, IntPtr native__this)
		{
			return Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).IsBannerV2;
		}

		/// <summary>
		/// InvokeVirtualBooleanMethod returns the primitive directly, so unlike the string getters
		/// there is no local reference to release.
		/// </summary>
		protected virtual unsafe bool IsBannerV2
		{
			[global::Android.Runtime.Register ("isBannerV2", "()Z", "GetIsBannerV2Handler")]
			get {
				const string __id = "isBannerV2.()Z";
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		/// <summary>
		/// IsButtonsDisplay, IsPartial and IsSticky follow the same boolean pattern as IsBannerV2.
		/// </summary>
		static Delegate GetIsButtonsDisplayHandler ()
		{
			if (cb_isButtonsDisplay == null)
				cb_isButtonsDisplay = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsButtonsDisplay);
			return cb_isButtonsDisplay;
		}

		static bool n_IsButtonsDisplay (IntPtr jnienv, IntPtr native__this)
		{
			return Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).IsButtonsDisplay;
		}

		protected virtual unsafe bool IsButtonsDisplay
		{
			[global::Android.Runtime.Register ("isButtonsDisplay", "()Z", "GetIsButtonsDisplayHandler")]
			get {
				const string __id = "isButtonsDisplay.()Z";
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		static Delegate GetIsPartialHandler ()
		{
			if (cb_isPartial == null)
				cb_isPartial = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsPartial);
			return cb_isPartial;
		}

		static bool n_IsPartial (IntPtr jnienv, IntPtr native__this)
		{
			return Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).IsPartial;
		}

		protected virtual unsafe bool IsPartial
		{
			[global::Android.Runtime.Register ("isPartial", "()Z", "GetIsPartialHandler")]
			get {
				const string __id = "isPartial.()Z";
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		static Delegate GetIsStickyHandler ()
		{
			if (cb_isSticky == null)
				cb_isSticky = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsSticky);
			return cb_isSticky;
		}

		static bool n_IsSticky (IntPtr jnienv, IntPtr native__this)
		{
			return Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).IsSticky;
		}

		protected virtual unsafe bool IsSticky
		{
			[global::Android.Runtime.Register ("isSticky", "()Z", "GetIsStickyHandler")]
			get {
				const string __id = "isSticky.()Z";
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		/// <summary>
		/// Same string pattern; only the visibility of the property below differs.
		/// </summary>
		static Delegate GetGetPositionHandler ()
		{
			if (cb_getPosition == null)
				cb_getPosition = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPosition);
			return cb_getPosition;
		}

		static IntPtr n_GetPosition (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).Position);
		}

		/// <summary>
		/// Public, unlike every getter here but ToJsonString, so outside code can read it without
		/// subclassing.
		/// </summary>
		public virtual unsafe string Position
		{
			[global::Android.Runtime.Register ("getPosition", "()Ljava/lang/String;", "GetGetPositionHandler")]
			get {
				const string __id = "getPosition.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetTextColorHandler ()
		{
			if (cb_getTextColor == null)
				cb_getTextColor = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTextColor);
			return cb_getTextColor;
		}

		static IntPtr n_GetTextColor (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).TextColor);
		}

		protected virtual unsafe string TextColor
		{
			[global::Android.Runtime.Register ("getTextColor", "()Ljava/lang/String;", "GetGetTextColorHandler")]
			get {
				const string __id = "getTextColor.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Handler for the one bound Java method that is not a getter.
		/// </summary>
		static Delegate GetToJsonStringHandler ()
		{
			if (cb_toJsonString == null)
				cb_toJsonString = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_ToJsonString);
			return cb_toJsonString;
		}

		/// <summary>
		/// Calls the managed ToJsonString, so the text from a managed override is what Java
		/// receives.
		/// </summary>
		static IntPtr n_ToJsonString (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (Java.Lang.Object.GetObject<Com.Obvetra.Digital.Mobilesdk.BannerData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).ToJsonString ());
		}

		/// <summary>
		/// A method rather than a property. It returns the Java object's JSON text unchanged, using
		/// the same lookup and local-reference release as the string getters.
		/// </summary>
		[global::Android.Runtime.Register ("toJsonString", "()Ljava/lang/String;", "GetToJsonStringHandler")]
		public virtual unsafe string ToJsonString ()
		{
			const string __id = "toJsonString.()Ljava/lang/String;";
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}
	}
}
