// Stand-in for Outlook's ribbon and (Outlook 2007) command bar UI: reads the add-in's ribbon XML and
// calls the callbacks it names, as Office does, to show and use the controls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using OfficeStandIn;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public partial class Host
    {
        const string ourExplorerRibbon = "Microsoft.Outlook.Explorer";
        const string ourAppointmentRibbon = "Microsoft.Outlook.Appointment";

        Office.IRibbonExtensibility myRibbon;
        /// <summary>The ribbon XML per ribbon id, as GetCustomUI gave it (null: no custom UI).</summary>
        Dictionary<string, XElement> myRibbonXml = new Dictionary<string, XElement>();

        void _GetCustomUI(string ribbonId)
        {
            string xml = myRibbon.GetCustomUI(ribbonId);
            myRibbonXml[ribbonId] = string.IsNullOrEmpty(xml) ? null : XElement.Parse(xml);
        }

        void _RibbonOnLoad(string ribbonId)
        {
            XElement root = myRibbonXml[ribbonId];
            string onLoad = root == null ? null : (string)root.Attribute("onLoad");
            if (!string.IsNullOrEmpty(onLoad))
                _Callback(onLoad, new StandInRibbonUI());
        }

        object _Callback(string name, params object[] args)
        {
            // A callback name the ribbon object has no public instance method for throws a
            // HostException here, and that includes a clicked control without onAction; Outlook
            // itself passes over a missing callback silently unless showing add-in user interface
            // errors is turned on.
            MethodInfo method = myRibbon.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance);
            if (method == null)
                throw new HostException("the ribbon object has no callback " + name);
            return method.Invoke(myRibbon, args);
        }

        /// <summary>
        /// The active window (the inspector if one is open, else the explorer) and its ribbon id; the
        /// id is null for the Outlook 2007 explorer, which has command bars.
        /// </summary>
        object _ActiveWindow(out string ribbonId)
        {
            Outlook.Inspector inspector = myApplication.ActiveInspector();
            if (inspector != null)
            {
                ribbonId = ourAppointmentRibbon;
                return inspector;
            }
            ribbonId = myUsesCommandBars ? null : ourExplorerRibbon;
            return _Explorer;
        }

        XElement _RibbonRoot(string ribbonId)
        {
            XElement root;
            if (!myRibbonXml.TryGetValue(ribbonId, out root) || root == null)
                throw new HostException("the add-in gave no ribbon XML for " + ribbonId);
            return root;
        }

        static string _Id(XElement e)
        {
            return (string)e.Attribute("id") ?? (string)e.Attribute("idMso") ?? (string)e.Attribute("idQ");
        }

        /// <summary>A static attribute, else the named callback's answer, else the default.</summary>
        object _Get(XElement e, string attribute, string callback, object fallback, params object[] args)
        {
            string value = attribute == null ? null : (string)e.Attribute(attribute);
            if (value != null)
                return fallback is bool ? (object)bool.Parse(value) : value;
            string name = (string)e.Attribute(callback);
            return name == null ? fallback : _Callback(name, args);
        }

        /// <summary>Like _Get, but a callback's exception shows as "error(...)".</summary>
        string _Show(XElement e, string attribute, string callback, object fallback, params object[] args)
        {
            try
            {
                return Convert.ToString(_Get(e, attribute, callback, fallback, args), CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                return "error(" + _Message(ex) + ")";
            }
        }

        /// <summary>The items of a dropDown or comboBox: static item children, else the callbacks.</summary>
        List<KeyValuePair<string, string>> _RibbonItems(XElement e, StandInRibbonControl control)
        {
            var items = e.Elements().Where(i => i.Name.LocalName == "item")
                .Select(i => new KeyValuePair<string, string>(_Id(i), (string)i.Attribute("label"))).ToList();
            if (items.Count == 0 && e.Attribute("getItemCount") != null)
            {
                int count = (int)_Callback((string)e.Attribute("getItemCount"), control);
                for (int i = 0; i < count; i++)
                    items.Add(new KeyValuePair<string, string>(
                        (string)_Get(e, null, "getItemID", "", control, i),
                        (string)_Get(e, null, "getItemLabel", "", control, i)));
            }
            return items;
        }

        string _Ribbon()
        {
            string ribbonId;
            object window = _ActiveWindow(out ribbonId);
            if (ribbonId == null)
                return _CommandBars((Outlook.Explorer)window);
            var answer = new StringBuilder();
            answer.AppendLine(ribbonId + (window is Outlook.Inspector ? " (inspector)" : " (explorer)"));
            _DescribeRibbon(_RibbonRoot(ribbonId), window, answer, "  ");
            return answer.ToString().TrimEnd();
        }

        void _DescribeRibbon(XElement parent, object window, StringBuilder answer, string indent)
        {
            foreach (XElement e in parent.Elements())
            {
                string kind = e.Name.LocalName;
                string id = _Id(e);
                if (kind == "item" || kind.EndsWith("eparator"))
                    continue;
                if (id == null)
                {
                    // customUI, ribbon, tabs and other containers without an id
                    _DescribeRibbon(e, window, answer, indent);
                    continue;
                }
                var control = new StandInRibbonControl(id, window);
                answer.Append(indent).Append(kind).Append(' ').Append(id);
                if (e.Attribute("label") != null || e.Attribute("getLabel") != null)
                    answer.Append(" \"").Append(_Show(e, "label", "getLabel", "", control)).Append('"');
                answer.Append(" visible=").Append(_Show(e, "visible", "getVisible", true, control));
                if (kind != "tab" && kind != "group")
                    answer.Append(" enabled=").Append(_Show(e, "enabled", "getEnabled", true, control));
                answer.AppendLine();
                if (kind == "dropDown" || kind == "comboBox" || kind == "gallery")
                {
                    string items;
                    try
                    {
                        items = string.Join(", ", _RibbonItems(e, control).Select(i => i.Key + " \"" + i.Value + "\""));
                    }
                    catch (Exception ex)
                    {
                        items = "error(" + _Message(ex) + ")";
                    }
                    answer.Append(indent).Append("  items: ").AppendLine(items);
                    answer.Append(indent).Append("  selected: ").AppendLine(kind == "comboBox"
                        ? _Show(e, "text", "getText", "", control)
                        : _Show(e, null, "getSelectedItemID", "", control));
                }
                _DescribeRibbon(e, window, answer, indent + "  ");
            }
        }

        /// <summary>The control with that id, after checking that the user could use it.</summary>
        XElement _UsableRibbonControl(string ribbonId, object window, string id)
        {
            XElement e = _RibbonRoot(ribbonId).Descendants().FirstOrDefault(d => d.Name.LocalName != "item" && _Id(d) == id);
            if (e == null)
                throw new HostException("no control '" + id + "' in the ribbon " + ribbonId);
            foreach (XElement shown in e.AncestorsAndSelf().Where(a => _Id(a) != null))
                if (!(bool)_Get(shown, "visible", "getVisible", true, new StandInRibbonControl(_Id(shown), window)))
                    throw new HostException("'" + _Id(shown) + "' is not visible");
            if (!(bool)_Get(e, "enabled", "getEnabled", true, new StandInRibbonControl(id, window)))
                throw new HostException("'" + id + "' is disabled");
            return e;
        }

        string _Click(string id)
        {
            string ribbonId;
            object window = _ActiveWindow(out ribbonId);
            if (ribbonId == null)
            {
                var button = _FindBarControl(((Outlook.Explorer)window).CommandBars.Cast<Office.CommandBar>().Select(b => b.Controls), id) as StandInCommandBarButton;
                if (button == null)
                    throw new HostException("no command bar button with Tag '" + id + "'");
                if (!button.Enabled)
                    throw new HostException("'" + id + "' is disabled");
                button.Execute();
                return "clicked " + id;
            }
            XElement e = _UsableRibbonControl(ribbonId, window, id);
            string onAction = (string)e.Attribute("onAction");
            if (onAction == null)
                throw new HostException("'" + id + "' has no onAction");
            _Callback(onAction, new StandInRibbonControl(id, window));
            return "clicked " + id;
        }

        string _Choose(string id, string choice)
        {
            string ribbonId;
            object window = _ActiveWindow(out ribbonId);
            if (ribbonId == null)
            {
                var combo = _FindBarControl(((Outlook.Explorer)window).CommandBars.Cast<Office.CommandBar>().Select(b => b.Controls), id) as StandInCommandBarComboBox;
                if (combo == null)
                    throw new HostException("no command bar combo box with Tag '" + id + "'");
                if (!combo.Enabled)
                    throw new HostException("'" + id + "' is disabled");
                for (int i = 1; i <= combo.ListCount; i++)
                {
                    if (_Same(combo.get_List(i), choice))
                    {
                        combo.Choose(i);
                        return "chose " + id + " = " + combo.get_List(i);
                    }
                }
                throw new HostException("no item '" + choice + "' in " + id);
            }
            XElement e = _UsableRibbonControl(ribbonId, window, id);
            var control = new StandInRibbonControl(id, window);
            List<KeyValuePair<string, string>> items = _RibbonItems(e, control);
            int index = items.FindIndex(i => _Same(i.Key, choice) || _Same(i.Value, choice));
            if (index < 0)
                throw new HostException("no item '" + choice + "' in " + id);
            if (e.Name.LocalName == "comboBox")
                _Callback((string)e.Attribute("onChange"), control, items[index].Value);
            else
                _Callback((string)e.Attribute("onAction"), control, items[index].Key, index);
            return "chose " + id + " = " + items[index].Key + " \"" + items[index].Value + "\"";
        }

        #region Outlook 2007 command bars

        string _CommandBars(Outlook.Explorer explorer)
        {
            var answer = new StringBuilder();
            answer.AppendLine("command bars (explorer)");
            foreach (Office.CommandBar bar in explorer.CommandBars)
            {
                answer.AppendLine("  bar \"" + bar.Name + "\" visible=" + bar.Visible);
                _DescribeBarControls(bar.Controls, answer, "    ");
            }
            return answer.ToString().TrimEnd();
        }

        static void _DescribeBarControls(Office.CommandBarControls controls, StringBuilder answer, string indent)
        {
            foreach (Office.CommandBarControl c in controls)
            {
                answer.AppendLine(indent + c.Type.ToString().Replace("msoControl", "") + " " + c.Tag + " \"" + c.Caption
                    + "\" visible=" + c.Visible + " enabled=" + c.Enabled);
                var combo = c as Office.CommandBarComboBox;
                if (combo != null)
                {
                    answer.AppendLine(indent + "  items: " + string.Join(", ", Enumerable.Range(1, combo.ListCount).Select(i => "\"" + combo.get_List(i) + "\"")));
                    answer.AppendLine(indent + "  selected: " + (combo.ListIndex > 0 ? combo.get_List(combo.ListIndex) : ""));
                }
                var popup = c as Office.CommandBarPopup;
                if (popup != null)
                    _DescribeBarControls(popup.Controls, answer, indent + "  ");
            }
        }

        static Office.CommandBarControl _FindBarControl(IEnumerable<Office.CommandBarControls> lists, string tag)
        {
            foreach (Office.CommandBarControls controls in lists)
            {
                foreach (Office.CommandBarControl c in controls)
                {
                    if (c.Tag == tag)
                        return c;
                    var popup = c as Office.CommandBarPopup;
                    Office.CommandBarControl inner = popup == null ? null : _FindBarControl(new[] { popup.Controls }, tag);
                    if (inner != null)
                        return inner;
                }
            }
            return null;
        }

        #endregion
    }
}
