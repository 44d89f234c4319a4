/*
 * A named string list persisted as one XML element whose text joins the items with a separator.
 * Load clears the list, then reads the element named Name and splits its text on the separator,
 * dropping empty pieces and duplicates. Save writes nothing when the list is empty. The list is
 * held by reference, so SetItems and GetItems share the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

internal sealed class ListSetting
{
    private string m_separator = ResourceStrings.ResolveString(548572066);
    private string m_name = "";
    private List<string> m_list = new List<string>();

    public ListSetting(string category)
    {
        Name = category;
    }

    public ListSetting(string category, List<string> list): this(category)
    {
        // The given list becomes the backing list itself, so later changes through either
        // reference are seen by both.
        SetItems(list);
    }

    #region Properties

    public string Separator
    {
        get { return m_separator; }
        set { m_separator = value; }
    }

    public string Name
    {
        get { return m_name; }
        set { m_name = value; }
    }

    #endregion

    #region Methods

    public List<string> GetItems()
    {
        return m_list;
    }

    public void SetItems(List<string> wordlist)
    {
        m_list = wordlist;
    }

    public bool Contains(string str)
    {
        return !CollectionUtil.IsListNullOrEmpty(GetItems()) &&
               GetItems().Contains(str);
    }

    public void Add(string str)
    {
        GetItems().Add(str);
    }

    public void InsertFirst(string str)
    {
        GetItems().Insert(0, str);
    }

    public void RemoveAt(int i)
    {
        GetItems().RemoveAt(i);
    }

    public int GetCount()
    {
        return GetItems().Count;
    }

    public void Load(XElement? el)
    {
        // Cleared first, so a missing element or empty text leaves an empty list; Clear acts on
        // whatever list is currently held, including one a caller passed in.
        GetItems().Clear();
        string s = XmlUtil.GetXElementValue(el, Name, string.Empty);
        if (!string.IsNullOrEmpty(s))
        {
            // Text a, separator, separator, b, separator, a gives items a and b: the empty piece
            // is dropped and the repeat removed.
            string[] str = s.Split(Separator, StringSplitOptions.RemoveEmptyEntries);
            SetItems(str.Distinct().ToList());
        }
    }

    public void Save(XElement root)
    {
        // An empty list writes no element; a later Load then finds no value and yields an empty
        // list.
        if (!CollectionUtil.IsListNullOrEmpty(GetItems()))
        {
            string joined = string.Join(Separator, GetItems());
            root.Add(new XElement(Name, joined));
        }
    }
    #endregion
}
