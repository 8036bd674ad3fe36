/*
 * Asks the signed-in customer whether to turn on biometric login, and yields the answer as a
 * BiometricsPreferences. Initialize reads the current customer from the store and the device's
 * supported biometric type, and passes both to the page. Configure hands HandleBiometryChoice to
 * the page as its choice callback. That handler tags the tapped button through the Tagger, passing
 * this component as the Taggable source, and then completes the component with the two flags. The
 * biometric type saved in Initialize is read by both the event tags and GetTagData, so Initialize
 * must run before a choice arrives for the tags to name the right method.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VueSharp;
using Xamarin.Forms;
using TalvoTia.Model;
using TalvoTia.Store;
using Veltalix.Model.Core;

using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Forms.Xform;

namespace TalvoTia.Vue;

public class AskBiometricsComponent : MainPageComponent<bool, BiometricsPreferences>, Taggable
{
    private TalvoTiaStore Store { get; }

    private BiometricAgent BiometricAgent { get; }

    private Tagger Tagger { get; }

    /// <summary>
    /// Holds the default enum value until Initialize stores the type the device reports.
    /// </summary>
    private BiometricAuthenticationType BiometricAuthenticationType { get; set; }

    /// <summary>
    /// Evaluates to null when the current presenter is not an AskBiometricsPage.
    /// </summary>
    private Ux.AskBiometricsPage AskBiometricsPage => Presenter as Ux.AskBiometricsPage;

    public AskBiometricsComponent(TalvoTiaStore store, BiometricAgent biometricAgent, Tagger tagger)
    {
        Store = store;
        BiometricAgent = biometricAgent;
        Tagger = tagger;
    }

    /// <summary>
    /// Only a TaggingPageName definition gets a value. Any other definition, or a biometric type
    /// outside the three cases below, returns null.
    /// </summary>
    public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
    {
        TagData tagData = null;

        if (taggingVariableDefinition is TaggingPageName)
        {
            switch (BiometricAuthenticationType)
            {
                // This case matches only when both flags are set and no others, so a value that
                // combines them with extra bits falls through to null.
                case BiometricAuthenticationType.Fingerprint | BiometricAuthenticationType.Face:
                    tagData = new TaggingVariable<string>(taggingVariableDefinition, "login_abilita face id or touch id");
                    break;

                case BiometricAuthenticationType.Face:
                    tagData = new TaggingVariable<string>(taggingVariableDefinition, "login_abilita face id");
                    break;

                case BiometricAuthenticationType.Fingerprint:
                    tagData = new TaggingVariable<string>(taggingVariableDefinition, "login_abilita touch id");
                    break;
            }
        }

        return tagData;
    }



    protected override Task Configure(bool state)
    {
        this.AskBiometricsPage.Configure(HandleBiometryChoice);

        return Task.CompletedTask;
    }

    protected override VueSharp.Presenter CreatePresenter() => new Ux.AskBiometricsPage();

    protected override async Task Initialize(bool state)
    {
        // Can only be a customer, since this is called on Home Page
        var customer = Store.State.ProfileState.CurrentUtilizer as TalvoTiaCustomer?;
        // Assumes the current utilizer is a TalvoTiaCustomer. If it is not, the cast of the null
        // value throws.
        var displayCustomer = ((Veltalix.Model.Core.Customer)customer).ToDisplayCustomer();

        // The page is initialized only after this await completes, so it receives the type the
        // device actually supports.
        this.BiometricAuthenticationType = await BiometricAgent.GetSupportedAuthenticationType();

        this.AskBiometricsPage.Initialize(displayCustomer, BiometricAuthenticationType);
    }

    protected override Task PresentInternal()
    {
        this.AskBiometricsPage.OnPresent();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Three flag pairs each log a tap event. When both flags are true, no event is logged, but the
    /// component still completes.
    /// </summary>
    private Task HandleBiometryChoice(bool shouldUseBiometricLogin, bool deniesUseOfBiometricLogin)
    {
        // All three events share this one-entry variable list.
        var actionEventVariables = new List<string>() { "action" };

        if (shouldUseBiometricLogin && !deniesUseOfBiometricLogin)
        {
            // The event is built from "tap", the enum name of the detected type (for example
            // "Face"), and the lowercased text of the tapped button.
            var taggingEventDefinition = new TaggingEventDefinition(
                actionEventVariables,
                "tap",
                this.BiometricAuthenticationType.ToString(),
                this.AskBiometricsPage.EnableButtonText.ToLower()
            );
            this.Tagger.TagEvent(taggingEventDefinition, this);
        }
        else if (!shouldUseBiometricLogin && !deniesUseOfBiometricLogin)
        {
            var taggingEventDefinition = new TaggingEventDefinition(
                actionEventVariables,
                "tap",
                this.BiometricAuthenticationType.ToString(),
                this.AskBiometricsPage.MaybeLaterText.ToLower()
            );
            this.Tagger.TagEvent(taggingEventDefinition, this);
        }
        else if (!shouldUseBiometricLogin && deniesUseOfBiometricLogin)
        {
            var taggingEventDefinition = new TaggingEventDefinition(
                actionEventVariables,
                "tap",
                this.BiometricAuthenticationType.ToString(),
                this.AskBiometricsPage.DoNotAskAgainText.ToLower()
            );
            this.Tagger.TagEvent(taggingEventDefinition, this);
        }

        // TrySetResult completes the component on the first choice; a later call does not replace
        // that result.
        CompletionSource.TrySetResult(new AskBiometricResult(shouldUseBiometricLogin, deniesUseOfBiometricLogin));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Carries the user's choice as the component's result. The properties are nullable to fit the
    /// interface, but HandleBiometryChoice always fills both with a value.
    /// </summary>
    private readonly struct AskBiometricResult : BiometricsPreferences
    {
        public bool? ShouldUseBiometricLogin { get; }

        public bool? DeniesUseOfBiometricLogin { get; }

        public AskBiometricResult(bool? shouldUseBiometricLogin, bool? deniesUseOfBiometricLogin)
        {
            this.ShouldUseBiometricLogin = shouldUseBiometricLogin;
            this.DeniesUseOfBiometricLogin = deniesUseOfBiometricLogin;
        }
    }
}
