/*
 * Wraps Office ribbon customUI XML in read-only definition objects arranged as ribbon, tabs,
 * groups and controls. Every property reads its attribute from the wrapped XElement on each
 * access. The collections are deferred LINQ queries, so each enumeration builds fresh wrapper
 * objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AddinImpl.XMLDef
{
  internal static class DefinitionNames
  {
    /// <summary>
    /// Tab and group names carry the customUI namespace, so only elements in that namespace match
    /// them.
    /// </summary>
    public static readonly XNamespace DefaultNS = XNamespace.Get("http://schemas.microsoft.com/office/2006/01/customui");
    public static readonly XName tab = DefaultNS + "tab";
    public static readonly XName group = DefaultNS + "group";
  }

  public abstract class DefinitionBase
  {
    protected XElement Element { get; private set; }

    protected DefinitionBase(XElement element)
    {
      Element = element;
    }

    #region prop

    /// <summary>
    /// Prefers id over idMso; null when neither attribute is present.
    /// </summary>
    public string ID { get { return (string)Element.Attribute("id") ?? (string)Element.Attribute("idMso"); } }
    #endregion

  }

  public class RibbonDefinition : DefinitionBase
  {
    /// <summary>
    /// Wraps the root element of the parsed string; malformed XML makes XDocument.Parse throw.
    /// </summary>
    public RibbonDefinition(string xml)
      : base(XDocument.Parse(xml).Root)
    {
    }

    public RibbonDefinition(XElement element)
      : base(element)
    {
    }

    #region properties
    /// <summary>
    /// Enumerates the tabs of the ribbon XML, each as one toolbar.
    /// </summary>
    public IEnumerable<ToolBarDefinition> Toolbars
    {
      // Descendants finds tabs at any depth below the root.
      get { return Element.Descendants(DefinitionNames.tab).Select(t => new ToolBarDefinition(t)); }
    }
    #endregion
  }

  public class ToolBarDefinition : DefinitionBase
  {
    public ToolBarDefinition(XElement element): base(element)
    {}

    #region properties
    public string Label { get { return (string)Element.Attribute("label"); } }

    public IEnumerable<GroupDefinition> Groups
    {
      // Only direct child groups are returned.
      get { return Element.Elements(DefinitionNames.group).Select(g=>new GroupDefinition(g)); }
    }
    #endregion
  }

  public class GroupDefinition : DefinitionBase
  {
    public GroupDefinition(XElement element)
      : base(element)
    {}

    #region properties
    public IEnumerable<ControlDefinition> Controls 
    { 
      get
      {
        // The switch matches on LocalName and ignores the namespace. Any unlisted child element
        // yields a null entry, so consumers have to skip nulls.
        return Element.Elements().Select(c=>
          {
            switch (c.Name.LocalName)
            {
              case EditBoxDefinition.ClassNameShort:
                return new EditBoxDefinition(c);

              case ButtonDefinition.ClassNameShort:
                return new ButtonDefinition(c);

              case DropDownDefinition.ClassNameShort:
                return new DropDownDefinition(c);
                
              case ComboBoxDefinition.ClassNameShort:
                return new ComboBoxDefinition(c);
                
              case MenuDefinition.ClassNameShort:
                return new MenuDefinition(c);
                
              case SplitButtonDefinition.ClassNameShort:
                return new SplitButtonDefinition(c);

              default:
                return (ControlDefinition)null;
            }
          });
      }
    }

    #endregion
  }

  public class ItemElementDefinition : DefinitionBase
  {
    public ItemElementDefinition(XElement element)
      : base(element)
    {}

    #region properties
    public string Label { get { return (string)Element.Attribute("label"); } }
    #endregion
  }

  public class ItemElementsDefinition : DefinitionBase
  {
    public ItemElementsDefinition(XElement element)
      : base(element)
    {}

    #region properties
    public IEnumerable<ItemElementDefinition> Items 
    { 
      // Every direct child is wrapped, whatever its element name.
      get { return Element.Elements().Select(c => new ItemElementDefinition(c)); } 
    }
    
    #endregion
  }

  public class ControlDefinition : DefinitionBase
  {
    /// <summary>
    /// Each subclass hides this with its own element name, which the group's switch uses to choose
    /// the wrapper.
    /// </summary>
    public const string ClassNameShort = "";

    public ControlDefinition(XElement element)
      : base(element)
    {}

    #region properties
    public virtual string Label { get { return (string)Element.Attribute("label"); } }
    /// <summary>
    /// True when a non-empty getLabel attribute is present.
    /// </summary>
    public bool LabelDynamic { get { return !string.IsNullOrEmpty((string)Element.Attribute("getLabel")); } }
    /// <summary>
    /// Falls back to supertip when screentip is missing or empty.
    /// </summary>
    public string Screentip
    {
      get
      {
        string tip = (string)Element.Attribute("screentip");
        if (string.IsNullOrEmpty(tip))
        {
          tip = (string)Element.Attribute("supertip");
        }
        return tip;
      }
    }
    #endregion
  }

  public class ButtonDefinition : ControlDefinition
  {
    public new const string ClassNameShort = "button";

    public ButtonDefinition(XElement element) : base(element)
    {}

    #region properties
    /// <summary>
    /// The explicit bool conversion throws ArgumentNullException when showImage is absent.
    /// </summary>
    public bool ShowImage { get { return (bool)Element.Attribute("showImage"); } }
    /// <summary>
    /// Falls back to imageMso when image is missing or empty.
    /// </summary>
    public string Image
    {
      get
      {
        string img = (string)Element.Attribute("image");
        if (string.IsNullOrEmpty(img))
        {
          img = (string)Element.Attribute("imageMso");
        }
        return img;
      }
    }
    #endregion
  }

  public class SplitButtonDefinition : ControlDefinition
  {
    public new const string ClassNameShort = "splitButton";

    public SplitButtonDefinition(XElement element) : base(element)
    {}

    #region properties
    public override string Label { get { return ID; } } // There is no Label on this one, use the ID
    /// <summary>
    /// Every child becomes a ButtonDefinition, whatever its element name.
    /// </summary>
    public IEnumerable<ButtonDefinition> Items
    {
      get { return Element.Elements().Select(c => new ButtonDefinition(c)); }
    } 
    #endregion
  }

  public class MenuDefinition : ControlDefinition
    {
        public new const string ClassNameShort = "menu";

        /// <summary>
        /// Exposes only the base control properties; its children are not enumerated.
        /// </summary>
        public MenuDefinition(XElement element) 
            : base(element)
        {
        }
    }

  public class ComboBoxDefinition : ControlDefinition
  {
    public new const string ClassNameShort = "comboBox";

    public ComboBoxDefinition(XElement element) : base(element)
    {}

    #region properties
    /// <summary>
    /// Each direct child becomes an item with its label attribute.
    /// </summary>
    public IEnumerable<ItemElementDefinition> Items
    {
      get { return Element.Elements().Select(c => new ItemElementDefinition(c)); }
    } 
    #endregion
  }

  public class DropDownDefinition : ControlDefinition
  {
    public new const string ClassNameShort = "dropDown";

    public DropDownDefinition(XElement element) : base(element)
    {}

    #region properties
    /// <summary>
    /// Each direct child becomes an item with its label attribute.
    /// </summary>
    public IEnumerable<ItemElementDefinition> Items
    {
      get { return Element.Elements().Select(c => new ItemElementDefinition(c)); }
    } 
    #endregion
  }

  /// <summary>
  /// Exposes only the inherited label, dynamic-label and screentip properties.
  /// </summary>
  public class EditBoxDefinition : ControlDefinition
  {
    public new const string ClassNameShort = "editBox";

    public EditBoxDefinition(XElement element) : base(element)
    {}

    #region properties
    #endregion
  }
}
