/*
 * Tracks the active marketing events, each paired with its availability, and keeps the set of
 * template ids those events include. From that set it derives a seasonal theme, based on which
 * themed planet template is in an active event. AddEvent, RemoveEvent and Clear each rebuild the
 * id set and then recompute the theme. Reset clears everything and sets the default theme
 * directly. Init creates the collections, and a coroutine sets Initialized once VersioningManager
 * reports that it is ready.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using BelmeZa;
using com.garrarel.mobs.module.eventmobs.template;
using allalor.common.patterns;
using allalor.common.template;
using com.garrarel.mobs.module.availability.template;
using com.garrarel.mobs.module.monster.template;
using com.garrarel.mobs.module.shop.template;
using com.garrarel.snowstorm.template;
using allalor.localization.driver.messaging;
using com.garrarel.mobs.module.quest.template;
using allalor.quest.context;
using AvailabilityTemplate = com.garrarel.mobs.module.availability.template.AvailabilityTemplate;
using GenericQuestTier = com.garrarel.mobs.module.quest.template.GenericQuestTier;
using Af = com.garrarel.mobs.module.availability.template.Af;

[AllalorManager]
public class MarketingEventManager : MonoSingleton<MarketingEventManager>
{
	#region Properties
	/// <summary>
	/// m_ActiveEvents and m_ActiveAvailability are appended together in AddEvent and removed
	/// together in RemoveEvent, so index i in one matches index i in the other.
	/// </summary>
	private List<EventTemplate> m_ActiveEvents;
	private List<AvailabilityTemplate> m_ActiveAvailability;
	/// <summary>
	/// Ids of templates included in any active event, rebuilt by UpdateTargetsActivated from the
	/// active events.
	/// </summary>
	private HashSet<string> m_IdsInActiveEvent;

    List<Quest> m_CurrentQuests;
    List<News> m_CurrentNews;
    List<Promo> m_CurrentPromo;
    List<ShopArticleTemplate> m_CurrentShopArticle;
    List<com.garrarel.mobs.module.planet.PlanetTemplate> m_CurrentPlanet;

    bool m_Initialized = false;

    /// <summary>
    /// Changed only by UpdateTheme and Reset.
    /// </summary>
    EGameTheme m_ActiveTheme = EGameTheme.DEFAULT;
	#endregion

    public List<EventTemplate> ActiveEvents
    {
        get
        {
            return m_ActiveEvents;
        }
    }

    public List<AvailabilityTemplate> ActiveAvailabilities
    {
        get
        {
            return m_ActiveAvailability;
        }
    }
    
    public bool Initialized
    {
        get
        {
            return m_Initialized;
        }
    }

   
    /// <summary>
    /// Returns "event" when nothing is active. Otherwise it returns the localized name of the first
    /// event in the list, which is the earliest added event that is still active.
    /// </summary>
    public string ActiveEventName
    {
        get
        {
            string ret = "event";
            if( m_ActiveEvents != null && m_ActiveEvents.Count > 0 )
            { 
				var nameLocalization = m_ActiveEvents[0].nameLocId; 
                ret = MonoSingleton<LocManager>.Instance.GetString(nameLocalization.sectionName, nameLocalization.stringGuid);
            }
            return ret;
        }
    }

    protected override void Init()
    {
        // The collections exist only after Init. Calling AddEvent, InEvent or the other methods
        // before Init would dereference null.
        m_IdsInActiveEvent = new HashSet<string>();
        m_ActiveEvents = new List<EventTemplate>();
        m_ActiveAvailability = new List<AvailabilityTemplate>();
        StartCoroutine("WaitForVersioningManagerReady");
    }
    
    IEnumerator WaitForVersioningManagerReady()
    {
        while (!MonoSingleton<VersioningManager>.Instance.Initialized)
        {
            yield return null;
        }
        
        // Initialized reflects only VersioningManager's readiness, not whether any events have
        // been added.
        m_Initialized = true;
    }

    protected override void OnDestroy()
    {
	    base.OnDestroy();
    }

    private void UpdateTheme()
    {
        EGameTheme previous = m_ActiveTheme;

		// All planet templates are fetched again on every theme update.
		var planetTemplates = Singleton<TemplateManager>.Instance.TemplateCache.GetByType<com.garrarel.mobs.module.planet.PlanetTemplate>();

		// Names are matched ignoring case; a missing planet yields null and its branch is skipped.
		var christmasPlanet = planetTemplates.Find(pl => pl.planetName.Equals("Christmas", StringComparison.InvariantCultureIgnoreCase));
		var summerPlanet = planetTemplates.Find(pl => pl.planetName.Equals("Summer", StringComparison.InvariantCultureIgnoreCase));
		var autumnPlanet = planetTemplates.Find(pl => pl.planetName.Equals("Autumn", StringComparison.InvariantCultureIgnoreCase));
		var valentinePlanet = planetTemplates.Find(pl => pl.planetName.Equals("Valentine", StringComparison.InvariantCultureIgnoreCase));

		// Checked in this priority order: Christmas, Summer, Autumn, Valentine. For example, if
		// both the Christmas and Summer planet ids are in active events, the theme becomes
		// CHRISTMAS.
		if( christmasPlanet != null && InEvent(christmasPlanet.Id) )
		{
			m_ActiveTheme = EGameTheme.CHRISTMAS;
		}
		else if( summerPlanet != null && InEvent(summerPlanet.Id) )
		{
			m_ActiveTheme = EGameTheme.SUMMER;
		}
		else if( autumnPlanet != null && InEvent(autumnPlanet.Id) )
		{
			m_ActiveTheme = EGameTheme.AUTUMN;
		}
		else if( valentinePlanet != null && InEvent(valentinePlanet.Id) )
		{
			m_ActiveTheme = EGameTheme.VALENTIN;
		}
		else
		{
			m_ActiveTheme = EGameTheme.DEFAULT;
		}

        if (previous != m_ActiveTheme)
        {
        }
    }

    void CheckAllItemsInEvent()
    {
    }
    
    public void AddEvent(EventTemplate aEvent, AvailabilityTemplate aAvail)
    {
        // An event already in the list is not added again, and the availability passed with it is
        // dropped. The ids and the theme are still rebuilt.
        if (!m_ActiveEvents.Contains(aEvent))
        {
            m_ActiveEvents.Add(aEvent);
            m_ActiveAvailability.Add(aAvail);
        }
        // Must run before UpdateTheme, because UpdateTheme reads the id set through InEvent.
        UpdateTargetsActivated();

        UpdateTheme();
    }

    public void Clear()
    {
        m_ActiveEvents.Clear();
        m_ActiveAvailability.Clear();
        UpdateTargetsActivated();

        UpdateTheme();
    }

    public void RemoveEvent(EventTemplate aEvent)
    {
        // Removes only the availability paired with aEvent.
        int index = m_ActiveEvents.IndexOf(aEvent);
        // IndexOf returns -1 when the event is not active; nothing is removed, but the ids and the
        // theme are still rebuilt.
        if (index >= 0)
        {
            m_ActiveEvents.RemoveAt(index);
            // Removing at the same index keeps the two lists aligned.
            m_ActiveAvailability.RemoveAt(index);
        }
        UpdateTargetsActivated();

        UpdateTheme();
    }

    public void UpdateTargetsActivated()
    {
        // Rebuilt from scratch on each call, so ids from removed events disappear. An id shared by
        // two events stays present while either event is active.
        m_IdsInActiveEvent.Clear();
        foreach (EventTemplate ev in m_ActiveEvents)
        {
            ev.includedTemplates.ForEach(toAdd =>
                {
                    if (!m_IdsInActiveEvent.Contains(toAdd))
                    {
                        m_IdsInActiveEvent.Add(toAdd);
                    }
                });
        }
    }

    public EGameTheme ActiveTheme
    {
        get
        {
            return m_ActiveTheme;
        }
    }

    public bool IsChristmas
    {
        get
        {
            return m_ActiveTheme == EGameTheme.CHRISTMAS;
        }
    }

    public bool IsSummer
    {
        get
        {
            return m_ActiveTheme == EGameTheme.SUMMER;
        }
    }

    public bool IsValentine
    {
        get
        {
            return m_ActiveTheme == EGameTheme.VALENTIN;
        }
    }

    public bool IsAutumn
    {
        get
        {
            return m_ActiveTheme == EGameTheme.AUTUMN;
        }
    }

    /// <summary>
    /// Reflects the id set as of the last rebuild or Reset.
    /// </summary>
    public bool InEvent(string aId)
    {
        return m_IdsInActiveEvent.Contains(aId);
    }
    
    /// <summary>
    /// Clears the ids, events and their availabilities and returns to the default theme.
    /// </summary>
    public void Reset()
    {
        // Unlike Clear, this does not call UpdateTargetsActivated or UpdateTheme; it sets the
        // theme directly.
        m_IdsInActiveEvent.Clear();

        m_ActiveTheme = EGameTheme.DEFAULT;
        m_ActiveEvents.Clear();
        m_ActiveAvailability.Clear();
    }
}
