/*
 * Builds a fixed catalog of keys, once, when the type is first used. Each key is filed under one
 * of six localized category labels and has a localized description, and all of this text is read
 * from resource strings. The static constructor resolves the category labels first and then fills
 * Features through AddEntry; after that the public methods only read the list. GetKeysByCategory
 * and GetAllKeys return new sorted key lists, with one extra localized label standing for every
 * category, and GetDescription looks up one key.
 */
using Morph.CSContracts.Localization;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Because the class is static, the runtime runs the static constructor once and in a thread-safe
/// way before any member is used. After that the list is only read, so lookups from several threads
/// see the same finished catalog.
/// </summary>
public static class LocalizedTextCatalog
{
    /// <summary>
    /// The six category labels hold localized text. GetKeysByCategory matches them by plain string
    /// equality, so a caller has to pass the same localized text, not a resource id or text in
    /// another language.
    /// </summary>
    private static readonly string category1;
    private static readonly string category2;
    private static readonly string category3;
    private static readonly string category4;
    private static readonly string category5;
    private static readonly string category6;
    /// <summary>
    /// Holds every entry in the order it was added. Only AddEntry, called from the static
    /// constructor, adds to it, and every lookup scans it from start to end.
    /// </summary>
    private static readonly List<CatalogEntry> Features;

    /// <summary>
    /// The order matters: the labels are set first, then the list is created, then the entries are
    /// added. If any call in here throws, the runtime wraps the exception in a
    /// TypeInitializationException, and every later use of the class throws again for the rest of
    /// the process.
    /// </summary>
    static LocalizedTextCatalog()
    {
        // Each label is resolved and then passed through localize, so it equals the category text
        // that the entries below are filed under.
        category1 = localize(ResourceStrings.ResolveString(548552426));
        category2 = localize(ResourceStrings.ResolveString(548639935));
        category3 = localize(ResourceStrings.ResolveString(548501701));
        category4 = localize(ResourceStrings.ResolveString(548501745));
        category5 = localize(ResourceStrings.ResolveString(548501731));
        category6 = localize(ResourceStrings.ResolveString(548501653));
        // The list must exist before the first AddEntry call, because AddEntry adds to it
        // directly; creating it after the entries would make type initialization fail with a null
        // reference.
        Features = new List<CatalogEntry>();

        // This first block holds 53 entries, all filed under category2. In each call the first
        // resolved string is the key and the last is the description; AddEntry localizes only the
        // description.
        AddEntry(ResourceStrings.ResolveString(548501643), category2, ResourceStrings.ResolveString(548501633));
        AddEntry(ResourceStrings.ResolveString(548501584), category2, ResourceStrings.ResolveString(548501573));
        AddEntry(ResourceStrings.ResolveString(548501528), category2, ResourceStrings.ResolveString(548501516));
        AddEntry(ResourceStrings.ResolveString(548503517), category2, ResourceStrings.ResolveString(548503505));
        AddEntry(ResourceStrings.ResolveString(548503449), category2, ResourceStrings.ResolveString(548503437));
        AddEntry(ResourceStrings.ResolveString(548503381), category2, ResourceStrings.ResolveString(548503370));
        AddEntry(ResourceStrings.ResolveString(548503314), category2, ResourceStrings.ResolveString(548503298));
        AddEntry(ResourceStrings.ResolveString(548503250), category2, ResourceStrings.ResolveString(548503236));
        AddEntry(ResourceStrings.ResolveString(548503189), category2, ResourceStrings.ResolveString(548503179));
        AddEntry(ResourceStrings.ResolveString(548503119), category2, ResourceStrings.ResolveString(548503108));
        AddEntry(ResourceStrings.ResolveString(548503091), category2, ResourceStrings.ResolveString(548503076));
        AddEntry(ResourceStrings.ResolveString(548503016), category2, ResourceStrings.ResolveString(548502938));
        AddEntry(ResourceStrings.ResolveString(548502860), category2, ResourceStrings.ResolveString(548502911));
        AddEntry(ResourceStrings.ResolveString(548502845), category2, ResourceStrings.ResolveString(548502833));
        AddEntry(ResourceStrings.ResolveString(548502726), category2, ResourceStrings.ResolveString(548502774));
        AddEntry(ResourceStrings.ResolveString(548502667), category2, ResourceStrings.ResolveString(548502714));
        AddEntry(ResourceStrings.ResolveString(548502649), category2, ResourceStrings.ResolveString(548502634));
        AddEntry(ResourceStrings.ResolveString(548502573), category2, ResourceStrings.ResolveString(548500443));
        AddEntry(ResourceStrings.ResolveString(548500381), category2, ResourceStrings.ResolveString(548500365));
        AddEntry(ResourceStrings.ResolveString(548500306), category2, ResourceStrings.ResolveString(548500289));
        AddEntry(ResourceStrings.ResolveString(548500257), category2, ResourceStrings.ResolveString(548500177));
        AddEntry(ResourceStrings.ResolveString(548500147), category2, ResourceStrings.ResolveString(548500129));
        AddEntry(ResourceStrings.ResolveString(548499982), category2, ResourceStrings.ResolveString(548500025));
        AddEntry(ResourceStrings.ResolveString(548499895), category2, ResourceStrings.ResolveString(548499806));
        AddEntry(ResourceStrings.ResolveString(548499649), category2, ResourceStrings.ResolveString(548499702));
        AddEntry(ResourceStrings.ResolveString(548499590), category2, ResourceStrings.ResolveString(548499640));
        AddEntry(ResourceStrings.ResolveString(548499577), category2, ResourceStrings.ResolveString(548499562));
        AddEntry(ResourceStrings.ResolveString(548501459), category2, ResourceStrings.ResolveString(548501446));
        AddEntry(ResourceStrings.ResolveString(548501431), category2, ResourceStrings.ResolveString(548501414));
        AddEntry(ResourceStrings.ResolveString(548501275), category2, ResourceStrings.ResolveString(548501257));
        AddEntry(ResourceStrings.ResolveString(548501185), category2, ResourceStrings.ResolveString(548501233));
        AddEntry(ResourceStrings.ResolveString(548501162), category2, ResourceStrings.ResolveString(548501077));
        AddEntry(ResourceStrings.ResolveString(548501005), category2, ResourceStrings.ResolveString(548500992));
        AddEntry(ResourceStrings.ResolveString(548500935), category2, ResourceStrings.ResolveString(548500984));
        AddEntry(ResourceStrings.ResolveString(548500908), category2, ResourceStrings.ResolveString(548500827));
        AddEntry(ResourceStrings.ResolveString(548500754), category2, ResourceStrings.ResolveString(548500741));
        AddEntry(ResourceStrings.ResolveString(548500687), category2, ResourceStrings.ResolveString(548500672));
        AddEntry(ResourceStrings.ResolveString(548500662), category2, ResourceStrings.ResolveString(548500650));
        AddEntry(ResourceStrings.ResolveString(548500506), category2, ResourceStrings.ResolveString(548500495));
        AddEntry(ResourceStrings.ResolveString(548490180), category2, ResourceStrings.ResolveString(548490225));
        AddEntry(ResourceStrings.ResolveString(548490066), category2, ResourceStrings.ResolveString(548490049));
        AddEntry(ResourceStrings.ResolveString(548490025), category2, ResourceStrings.ResolveString(548489942));
        AddEntry(ResourceStrings.ResolveString(548489909), category2, ResourceStrings.ResolveString(548489895));
        AddEntry(ResourceStrings.ResolveString(548489743), category2, ResourceStrings.ResolveString(548489731));
        AddEntry(ResourceStrings.ResolveString(548489711), category2, ResourceStrings.ResolveString(548489630));
        AddEntry(ResourceStrings.ResolveString(548489594), category2, ResourceStrings.ResolveString(548489580));
        AddEntry(ResourceStrings.ResolveString(548489417), category2, ResourceStrings.ResolveString(548489465));
        AddEntry(ResourceStrings.ResolveString(548489380), category2, ResourceStrings.ResolveString(548489301));
        AddEntry(ResourceStrings.ResolveString(548489256), category2, ResourceStrings.ResolveString(548491220));
        AddEntry(ResourceStrings.ResolveString(548491182), category2, ResourceStrings.ResolveString(548491096));
        AddEntry(ResourceStrings.ResolveString(548490972), category2, ResourceStrings.ResolveString(548490951));
        AddEntry(ResourceStrings.ResolveString(548490835), category2, ResourceStrings.ResolveString(548490878));
        AddEntry(ResourceStrings.ResolveString(548490742), category2, ResourceStrings.ResolveString(548490720));

        // This block holds 36 entries filed under category1. The blocks are added in the order
        // category2, category1, category4, category5, category3, category6, but this order does
        // not show up in any results, because every key list is sorted.
        AddEntry(ResourceStrings.ResolveString(548490563), category1, ResourceStrings.ResolveString(548490614));
        AddEntry(ResourceStrings.ResolveString(548490503), category1, ResourceStrings.ResolveString(548490549));
        AddEntry(ResourceStrings.ResolveString(548490391), category1, ResourceStrings.ResolveString(548490381));
        AddEntry(ResourceStrings.ResolveString(548490410), category1, ResourceStrings.ResolveString(548490335));
        AddEntry(ResourceStrings.ResolveString(548490359), category1, ResourceStrings.ResolveString(548490347));
        AddEntry(ResourceStrings.ResolveString(548490283), category1, ResourceStrings.ResolveString(548488157));
        AddEntry(ResourceStrings.ResolveString(548488091), category1, ResourceStrings.ResolveString(548488080));
        AddEntry(ResourceStrings.ResolveString(548488111), category1, ResourceStrings.ResolveString(548488098));
        AddEntry(ResourceStrings.ResolveString(548488058), category1, ResourceStrings.ResolveString(548488048));
        AddEntry(ResourceStrings.ResolveString(548487997), category1, ResourceStrings.ResolveString(548487987));
        AddEntry(ResourceStrings.ResolveString(548487872), category1, ResourceStrings.ResolveString(548487926));
        AddEntry(ResourceStrings.ResolveString(548487824), category1, ResourceStrings.ResolveString(548487814));
        AddEntry(ResourceStrings.ResolveString(548487751), category1, ResourceStrings.ResolveString(548487803));
        AddEntry(ResourceStrings.ResolveString(548487686), category1, ResourceStrings.ResolveString(548487736));
        AddEntry(ResourceStrings.ResolveString(548487658), category1, ResourceStrings.ResolveString(548487648));
        AddEntry(ResourceStrings.ResolveString(548487597), category1, ResourceStrings.ResolveString(548487587));
        AddEntry(ResourceStrings.ResolveString(548487531), category1, ResourceStrings.ResolveString(548487521));
        AddEntry(ResourceStrings.ResolveString(548487388), category1, ResourceStrings.ResolveString(548487379));
        AddEntry(ResourceStrings.ResolveString(548487394), category1, ResourceStrings.ResolveString(548487320));
        AddEntry(ResourceStrings.ResolveString(548487262), category1, ResourceStrings.ResolveString(548487252));
        AddEntry(ResourceStrings.ResolveString(548487192), category1, ResourceStrings.ResolveString(548487182));
        AddEntry(ResourceStrings.ResolveString(548489169), category1, ResourceStrings.ResolveString(548489158));
        AddEntry(ResourceStrings.ResolveString(548489143), category1, ResourceStrings.ResolveString(548489132));
        AddEntry(ResourceStrings.ResolveString(548488987), category1, ResourceStrings.ResolveString(548488976));
        AddEntry(ResourceStrings.ResolveString(548488958), category1, ResourceStrings.ResolveString(548488945));
        AddEntry(ResourceStrings.ResolveString(548488768), category1, ResourceStrings.ResolveString(548488819));
        AddEntry(ResourceStrings.ResolveString(548488705), category1, ResourceStrings.ResolveString(548488757));
        AddEntry(ResourceStrings.ResolveString(548488645), category1, ResourceStrings.ResolveString(548488694));
        AddEntry(ResourceStrings.ResolveString(548488637), category1, ResourceStrings.ResolveString(548488624));
        AddEntry(ResourceStrings.ResolveString(548488554), category1, ResourceStrings.ResolveString(548488544));
        AddEntry(ResourceStrings.ResolveString(548488405), category1, ResourceStrings.ResolveString(548488394));
        AddEntry(ResourceStrings.ResolveString(548488375), category1, ResourceStrings.ResolveString(548488364));
        AddEntry(ResourceStrings.ResolveString(548488221), category1, ResourceStrings.ResolveString(548488212));
        AddEntry(ResourceStrings.ResolveString(548494282), category1, ResourceStrings.ResolveString(548494273));
        AddEntry(ResourceStrings.ResolveString(548494264), category1, ResourceStrings.ResolveString(548494253));
        AddEntry(ResourceStrings.ResolveString(548494141), category1, ResourceStrings.ResolveString(548494130));

        // This block holds 13 entries filed under category4.
        AddEntry(ResourceStrings.ResolveString(548493962), category4, ResourceStrings.ResolveString(548493953));
        AddEntry(ResourceStrings.ResolveString(548493850), category4, ResourceStrings.ResolveString(548493839));
        AddEntry(ResourceStrings.ResolveString(548493818), category4, ResourceStrings.ResolveString(548493804));
        AddEntry(ResourceStrings.ResolveString(548493742), category4, ResourceStrings.ResolveString(548493728));
        AddEntry(ResourceStrings.ResolveString(548493682), category4, ResourceStrings.ResolveString(548493667));
        AddEntry(ResourceStrings.ResolveString(548493617), category4, ResourceStrings.ResolveString(548493604));
        AddEntry(ResourceStrings.ResolveString(548493558), category4, ResourceStrings.ResolveString(548493544));
        AddEntry(ResourceStrings.ResolveString(548493495), category4, ResourceStrings.ResolveString(548493481));
        AddEntry(ResourceStrings.ResolveString(548493416), category4, ResourceStrings.ResolveString(548493336));
        AddEntry(ResourceStrings.ResolveString(548550553), category4, ResourceStrings.ResolveString(548493349));
        AddEntry(ResourceStrings.ResolveString(548495305), category4, ResourceStrings.ResolveString(548495357));
        AddEntry(ResourceStrings.ResolveString(548495263), category4, ResourceStrings.ResolveString(548495247));
        AddEntry(ResourceStrings.ResolveString(548495168), category4, ResourceStrings.ResolveString(548495216));

        // This block holds 19 entries filed under category5.
        AddEntry(ResourceStrings.ResolveString(548495103), category5, ResourceStrings.ResolveString(548495090));
        AddEntry(ResourceStrings.ResolveString(548494982), category5, ResourceStrings.ResolveString(548495031));
        AddEntry(ResourceStrings.ResolveString(548494919), category5, ResourceStrings.ResolveString(548494971));
        AddEntry(ResourceStrings.ResolveString(548494879), category5, ResourceStrings.ResolveString(548494868));
        AddEntry(ResourceStrings.ResolveString(548494899), category5, ResourceStrings.ResolveString(548494887));
        AddEntry(ResourceStrings.ResolveString(548494744), category5, ResourceStrings.ResolveString(548494733));
        AddEntry(ResourceStrings.ResolveString(548494702), category5, ResourceStrings.ResolveString(548494693));
        AddEntry(ResourceStrings.ResolveString(548476736), category5, ResourceStrings.ResolveString(548494542));
        AddEntry(ResourceStrings.ResolveString(548494484), category5, ResourceStrings.ResolveString(548494469));
        AddEntry(ResourceStrings.ResolveString(548494451), category5, ResourceStrings.ResolveString(548494433));
        AddEntry(ResourceStrings.ResolveString(548492255), category5, ResourceStrings.ResolveString(548492239));
        AddEntry(ResourceStrings.ResolveString(548492257), category5, ResourceStrings.ResolveString(548492174));
        AddEntry(ResourceStrings.ResolveString(548492100), category5, ResourceStrings.ResolveString(548492144));
        AddEntry(ResourceStrings.ResolveString(548492072), category5, ResourceStrings.ResolveString(548491997));
        AddEntry(ResourceStrings.ResolveString(548492003), category5, ResourceStrings.ResolveString(548491920));
        AddEntry(ResourceStrings.ResolveString(548491841), category5, ResourceStrings.ResolveString(548491890));
        AddEntry(ResourceStrings.ResolveString(548491811), category5, ResourceStrings.ResolveString(548491736));
        AddEntry(ResourceStrings.ResolveString(548491678), category5, ResourceStrings.ResolveString(548491665));
        AddEntry(ResourceStrings.ResolveString(548491683), category5, ResourceStrings.ResolveString(548491604));

        // This block holds 34 entries filed under category3.
        AddEntry(ResourceStrings.ResolveString(548491618), category3, ResourceStrings.ResolveString(548491538));
        AddEntry(ResourceStrings.ResolveString(548491479), category3, ResourceStrings.ResolveString(548491469));
        AddEntry(ResourceStrings.ResolveString(548491392), category3, ResourceStrings.ResolveString(548491445));
        AddEntry(ResourceStrings.ResolveString(548491375), category3, ResourceStrings.ResolveString(548491363));
        AddEntry(ResourceStrings.ResolveString(548493275), category3, ResourceStrings.ResolveString(548493259));
        AddEntry(ResourceStrings.ResolveString(548493237), category3, ResourceStrings.ResolveString(548493216));
        AddEntry(ResourceStrings.ResolveString(548493063), category3, ResourceStrings.ResolveString(548493117));
        AddEntry(ResourceStrings.ResolveString(548493049), category3, ResourceStrings.ResolveString(548493034));
        AddEntry(ResourceStrings.ResolveString(548492963), category3, ResourceStrings.ResolveString(548492887));
        AddEntry(ResourceStrings.ResolveString(548492896), category3, ResourceStrings.ResolveString(548492819));
        AddEntry(ResourceStrings.ResolveString(548492771), category3, ResourceStrings.ResolveString(548492696));
        AddEntry(ResourceStrings.ResolveString(548492652), category3, ResourceStrings.ResolveString(548492574));
        AddEntry(ResourceStrings.ResolveString(548492481), category3, ResourceStrings.ResolveString(548492535));
        AddEntry(ResourceStrings.ResolveString(548492473), category3, ResourceStrings.ResolveString(548492457));
        AddEntry(ResourceStrings.ResolveString(548492304), category3, ResourceStrings.ResolveString(548492351));
        AddEntry(ResourceStrings.ResolveString(548514809), category3, ResourceStrings.ResolveString(548514794));
        AddEntry(ResourceStrings.ResolveString(548514727), category3, ResourceStrings.ResolveString(548514647));
        AddEntry(ResourceStrings.ResolveString(548514579), category3, ResourceStrings.ResolveString(548514565));
        AddEntry(ResourceStrings.ResolveString(548514500), category3, ResourceStrings.ResolveString(548514550));
        AddEntry(ResourceStrings.ResolveString(548514399), category3, ResourceStrings.ResolveString(548514379));
        AddEntry(ResourceStrings.ResolveString(548514309), category3, ResourceStrings.ResolveString(548514355));
        AddEntry(ResourceStrings.ResolveString(548514287), category3, ResourceStrings.ResolveString(548514204));
        AddEntry(ResourceStrings.ResolveString(548514130), category3, ResourceStrings.ResolveString(548514113));
        AddEntry(ResourceStrings.ResolveString(548514108), category3, ResourceStrings.ResolveString(548514092));
        AddEntry(ResourceStrings.ResolveString(548513951), category3, ResourceStrings.ResolveString(548513937));
        AddEntry(ResourceStrings.ResolveString(548513860), category3, ResourceStrings.ResolveString(548513909));
        AddEntry(ResourceStrings.ResolveString(548515817), category3, ResourceStrings.ResolveString(548515735));
        AddEntry(ResourceStrings.ResolveString(548515601), category3, ResourceStrings.ResolveString(548515585));
        AddEntry(ResourceStrings.ResolveString(548515583), category3, ResourceStrings.ResolveString(548515568));
        AddEntry(ResourceStrings.ResolveString(548515496), category3, ResourceStrings.ResolveString(548515417));
        AddEntry(ResourceStrings.ResolveString(548515345), category3, ResourceStrings.ResolveString(548515390));
        AddEntry(ResourceStrings.ResolveString(548515318), category3, ResourceStrings.ResolveString(548515301));
        AddEntry(ResourceStrings.ResolveString(548515241), category3, ResourceStrings.ResolveString(548515162));
        AddEntry(ResourceStrings.ResolveString(548515014), category3, ResourceStrings.ResolveString(548515060));

        // This last block holds 13 entries filed under category6. After it, Features holds 168
        // entries in total (53 + 36 + 13 + 19 + 34 + 13).
        AddEntry(ResourceStrings.ResolveString(548514934), category6, ResourceStrings.ResolveString(548514918));
        AddEntry(ResourceStrings.ResolveString(548512726), category6, ResourceStrings.ResolveString(548512711));
        AddEntry(ResourceStrings.ResolveString(548512640), category6, ResourceStrings.ResolveString(548512690));
        AddEntry(ResourceStrings.ResolveString(548512536), category6, ResourceStrings.ResolveString(548512522));
        AddEntry(ResourceStrings.ResolveString(548512494), category6, ResourceStrings.ResolveString(548512414));
        AddEntry(ResourceStrings.ResolveString(548512343), category6, ResourceStrings.ResolveString(548512327));
        AddEntry(ResourceStrings.ResolveString(548512318), category6, ResourceStrings.ResolveString(548512305));
        AddEntry(ResourceStrings.ResolveString(548512255), category6, ResourceStrings.ResolveString(548512242));
        AddEntry(ResourceStrings.ResolveString(548512129), category6, ResourceStrings.ResolveString(548512176));
        AddEntry(ResourceStrings.ResolveString(548512114), category6, ResourceStrings.ResolveString(548512098));
        AddEntry(ResourceStrings.ResolveString(548512043), category6, ResourceStrings.ResolveString(548511963));
        AddEntry(ResourceStrings.ResolveString(548511969), category6, ResourceStrings.ResolveString(548511893));
        AddEntry(ResourceStrings.ResolveString(548511916), category6, ResourceStrings.ResolveString(548511839));
    }

    /// <summary>
    /// The key and the category are stored exactly as received. The category is already localized
    /// by the caller, and the key is the resolved string without localization.
    /// </summary>
    private static void AddEntry(string key, string category, string description)
    {
        // Only the description is localized here, so GetDescription returns text in the language
        // the Localizer uses while the type is being initialized. Later changes to that language
        // do not update the stored text.
        Features.Add(new CatalogEntry(key, category, localize(description)));
    }

    /// <summary> 
    /// Get the keys of a category, or all keys for the "all" category 
    /// </summary> 
    /// <param name="category"></param> 
    /// <returns></returns> 
    public static List<string> GetKeysByCategory(string category)
    {
        // The label returned for this one extra resource string stands for every category and
        // short-cuts to GetAllKeys. Example: with entries (b, X), (a, X) and (c, Y), asking for X
        // gives [a, b], asking for this label gives [a, b, c], and asking for an unknown label
        // gives an empty list, never null.
        if (category == localize(ResourceStrings.ResolveString(548597281)))
            return GetAllKeys();
        else
            return Features.Where(f => f.GetCategory() == category)
            .Select(f => f.GetKey())
            .OrderBy(k => k).ToList();
    }
    /// <summary> 
    /// Get list of all keys 
    /// </summary> 
    /// <returns></returns> 
    public static List<string> GetAllKeys()
    {
        // Builds a new list on each call, so a caller may change it without touching the catalog.
        // Keys are sorted with the default string comparer, which follows the current culture, and
        // a key added twice would appear twice.
        return Features
            .Select(f => f.GetKey())
            .OrderBy(k => k).ToList();
    }
    /// <summary> 
    /// Get the description of a key 
    /// </summary> 
    /// <param name="key"></param> 
    /// <returns></returns> 
    public static string? GetDescription(string key)
    {
        // An unknown key, or a null key, matches nothing and gives null. SingleOrDefault throws an
        // InvalidOperationException if two entries share the key, so each key must appear only
        // once among the AddEntry calls.
        CatalogEntry? result = Features.SingleOrDefault(f => f.GetKey() == key);

        // The description was already localized when the entry was added, so it is returned as
        // stored.
        return result?.Description;
    }

    /// <summary>
    /// Every category label, every description and the all-categories label pass through this one
    /// wrapper, so the stored and compared strings are localized the same way.
    /// </summary>
    private static string localize(string str)
    {
        return Localizer.Localize(str);
    }

    /// <summary>
    /// A nested private holder, so only the catalog creates entries or sees their setters.
    /// </summary>
    private sealed class CatalogEntry
    {
        private string key = string.Empty;
        private string category = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary> 
        /// Creates a catalog entry 
        /// </summary> 
        /// <param name="key">key</param> 
        /// <param name="category">category</param> 
        /// <param name="description">description</param> 
        public CatalogEntry(string key, string category, string description)
        {
            // Key and category go through their setters, and the description is stored as given,
            // which AddEntry has already localized.
            SetKey(key);
            SetCategory(category);
            Description = description;
        }

        public string GetKey() => key;
        public void SetKey(string value) => key = value;
        public string GetCategory() => category;
        public void SetCategory(string value) => category = value;
    }
}
