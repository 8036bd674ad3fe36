/*
 * Holds a fixed lookup table that maps a screen component type, optionally paired with a
 * subcomponent type, to six page-tagging strings (channel, name, section, technology, title,
 * type). ComponentTaggingHelper builds the table once in its constructor as an immutable array.
 * GetComponentNomenclature then scans that array in order and returns the first matching entry's
 * ComponentNomenclature, or null when nothing matches.
 */
namespace TalvoTia.Service
{
	#nullable enable
	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Linq;
	using Veltalix.Forms.Service.Core;
	
	/// <summary>
	/// Six read-only strings describing a page for tagging; any of them may be null, and the table
	/// below uses null for values it leaves unset.
	/// </summary>
	public readonly struct ComponentNomenclature
	{
		public string PageChannel { get; }
		public string PageName { get; }
		public string PageSection { get; }
		public string PageTechnology { get; }
		public string PageTitle { get; }
		public string PageType { get; }
		
		/// <summary>
		/// Stores each argument as given, with no validation or defaults, so nulls pass straight
		/// through to the properties.
		/// </summary>
		public ComponentNomenclature(
			string pageChannel,
			string pageName,
			string pageSection,
			string pageTechnology,
			string pageTitle,
			string pageType)
		{
			this.PageChannel = pageChannel;
			this.PageName = pageName;
			this.PageSection = pageSection;
			this.PageTechnology = pageTechnology;
			this.PageTitle = pageTitle;
			this.PageType = pageType;
		}
	}

	/// <summary>
	/// Wraps the component-to-nomenclature table together with the Tagger supplied at construction.
	/// </summary>
	public readonly struct ComponentTaggingHelper
	{
		/// <summary>
		/// Lookups depend on the order of this array: the first matching entry wins, so reordering
		/// entries can change results for component-only queries.
		/// </summary>
		ImmutableArray<ComponentSubcomponentDefinition> ComponentSubcomponentDefinitions { get; }
		Tagger Tagger { get; }
		public ComponentTaggingHelper(Tagger tagger)
		{
			this.Tagger = tagger;
			// Each entry is component type, optional subcomponent type (null for none), and the
			// nomenclature. A component type can appear several times, as HomeComponent does with
			// five subcomponents and StoreComponent does once alone and once with
			// OnlineServicesSubcomponent.
			this.ComponentSubcomponentDefinitions = new List<ComponentSubcomponentDefinition>
			{
				new ComponentSubcomponentDefinition(typeof(Vue.BiometricsSigninComponent), null, new ComponentNomenclature(
					"app", 
					null, 
					"altro", 
					"native",
					null,
					"altro"
				)),
				new ComponentSubcomponentDefinition(typeof(Vue.PinSigninComponent), null, new ComponentNomenclature(
					"app", 
					null, 
					"altro", 
					"native",
					"Inserisci pin",
					"altro"
				)),
				new ComponentSubcomponentDefinition(typeof(Vue.AskBiometricsComponent), null, new ComponentNomenclature(
					"app", 
					null, 
					"altro", 
					"native",
					null,
					"settings"
				)),
				new ComponentSubcomponentDefinition(typeof(Vue.PinSetComponent), null, new ComponentNomenclature(
					"app", 
					"imposta pin", 
					"altro", 
					"native",
					"Imposta PIN", 
					"settings"
				)),
				new ComponentSubcomponentDefinition(typeof(Vue.PermissionComponent), null, new ComponentNomenclature(
					"app", 
					null, 
					"altro", 
					"native",
					null,
					"settings"
				)),
				new ComponentSubcomponentDefinition(
					typeof(TalvoTiaPopupComponent), null, 
					new ComponentNomenclature("app", null, null, "native", null, null)),
				new ComponentSubcomponentDefinition(
					typeof(Vue.HomeComponent), 
					typeof(Vue.TalvoTiaAccountSelectorPanelComponent), 
					new ComponentNomenclature("app", "home", "home", "native", null, "static")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.HomeComponent),
					typeof(Vue.HomeSubcomponents.GiftCardCoverflowSubcomponent),
					new ComponentNomenclature("app", "home", "home", "native", null, "static")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.HomeComponent),
					typeof(Vue.HomeSubcomponents.InfoBoxSubcomponent),
					new ComponentNomenclature("app", "home", "home", "native", null, "static")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.HomeComponent),
					typeof(Vue.HomeSubcomponents.BannerCarouselSubcomponent),
					new ComponentNomenclature("app", "home", "home", "native", null, "static")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.HomeComponent),
					typeof(Vue.HomeSubcomponents.StoreCarouselSubcomponent),
					new ComponentNomenclature("app", "home", "home", "native", null, "static")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.ProfileComponent), 
					null, 
					new ComponentNomenclature("app", "profilo", "account", "native", "Profilo", "settings")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.ChangeEmailComponent), 
					null, 
					new ComponentNomenclature("app", "modifica email", "account", "native", "Inserisci il nuovo indirizzo mail", "settings")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.NewPasswordComponent), 
					null, 
					new ComponentNomenclature("app", "modifica password>crea", "account", "native", "Crea una password", "settings")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.TalvoTiaMapStoreResultsPanelSubcomponent), 
					null, 
					new ComponentNomenclature("app", "lista locali", "cerca locali", "native", null, "element detail")),
				new ComponentSubcomponentDefinition(
					typeof(Veltalix.Forms.StoreComponent), 
					null, 
					new ComponentNomenclature("app", "mappa locali", "cerca locali", "native", null, "search / filter")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.TalvoTiaMapRetailerDetailPanelComponent), 
					null, 
					new ComponentNomenclature("app", "mappa locali>selected", "cerca locali", "native", null, "search / filter")),
				new ComponentSubcomponentDefinition(
					typeof(Veltalix.Forms.StoreComponent),
					typeof(Vue.StoreSubcomponents.OnlineServicesSubcomponent),
					new ComponentNomenclature("app", "lista locali online", "cerca locali", "native", null, "element list")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.TalvoTiaConnectComponent), 
					null, 
					new ComponentNomenclature("app", "login", "altro", "native", "Accedi", "form")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.NotificationsComponent), 
					null, 
					new ComponentNomenclature("app", "notifiche", "altro", "native", "Notifiche", "element list")),
				new ComponentSubcomponentDefinition(
					typeof(Vue.NotificationDetailComponent), 
					null, 
					new ComponentNomenclature("app", "notifiche>dettaglio", "altro", "native", "Notifiche", "element detail")),
			}.ToImmutableArray();
			
		}

		/// <summary>
		/// Returns the nomenclature for the given component, narrowed by subcomponent when one is
		/// supplied, or null when the table has no match.
		/// </summary>
		public ComponentNomenclature? GetComponentNomenclature(Type componentType, Type subcomponentType)
		{
			ComponentSubcomponentDefinition? componentTaggingDefinition = null;
			// With no subcomponent, the entry's own subcomponent is ignored. For HomeComponent
			// this returns the first HomeComponent entry, the
			// TalvoTiaAccountSelectorPanelComponent one. For StoreComponent it returns the entry
			// with a null subcomponent, "mappa locali", only because that entry comes before the
			// OnlineServicesSubcomponent one.
			if (subcomponentType == null)
			{
				// The cast to a nullable struct makes FirstOrDefault yield null on no match.
				// Without it, the result would be a default struct that HasValue could not tell
				// apart from a real entry.
				componentTaggingDefinition = this.ComponentSubcomponentDefinitions
					.Where(d => d.ComponentType == componentType)
					.Cast<ComponentSubcomponentDefinition?>()
					.FirstOrDefault();
			}
			else
			{
				// Both types must match exactly, so entries with a null subcomponent are never
				// returned here. For example, StoreComponent with OnlineServicesSubcomponent gives
				// "lista locali online", while StoreComponent with any other subcomponent type
				// gives null.
				componentTaggingDefinition = this.ComponentSubcomponentDefinitions
					.Where(d => d.ComponentType == componentType)
					.Where(d => d.SubcomponentType == subcomponentType)
					.Cast<ComponentSubcomponentDefinition?>()
					.FirstOrDefault();
			}
			// Null here means no entry matched. Callers get null rather than a nomenclature whose
			// fields are all null.
			if (!componentTaggingDefinition.HasValue)
                return null;
			return componentTaggingDefinition.Value.ComponentNomenclature;
		}
		
		/// <summary>
		/// One row of the lookup table, visible only inside ComponentTaggingHelper.
		/// </summary>
		readonly struct ComponentSubcomponentDefinition
		{
			public Type ComponentType { get; }
			/// <summary>
			/// Null means the row describes the component on its own. Such a row can only be found
			/// by a lookup that passes a null subcomponent.
			/// </summary>
			public Type SubcomponentType { get; }
			public ComponentNomenclature ComponentNomenclature { get; }
			public ComponentSubcomponentDefinition(Type componentType, Type subcomponentType, ComponentNomenclature componentNomenclature)
			{
				this.ComponentType = componentType;
				this.SubcomponentType = subcomponentType;
				this.ComponentNomenclature = componentNomenclature;
			}
		}
	}
}
