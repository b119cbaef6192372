/*
 * Maps handler names attached to parameter categories, groups and single items onto changes to the
 * WPF controls built for a receiver's parameters. ParseCatHandler and ParseHandler take an already
 * built container and the receiver model. They return the same container restyled or trimmed, a
 * replacement control, or, in ParseCatHandler, null. The Tune and Handle methods then link
 * controls to each other by matching names, and several of them act on the last element of the
 * list they are given, so that control must be last when they are called. Every style is looked up
 * in the static Resources dictionary, which must be assigned before any handler that reads it
 * runs.
 */
using Controllers;
using Gnss;
using LocalResources;
using NetFwBase;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Utilities;

namespace ParametersBuilder
{
  public class GroupHandler 
  {
    /// <summary>
    /// Shared style dictionary for every handler; keys such as "Invisible", "WrapGroup" or
    /// "EditableArray" must exist in it, and a missing key yields null rather than a style.
    /// </summary>
    public static ResourceDictionary Resources;

    /// <summary>
    /// Applies a category-level handler and returns the container to show, a replacement container,
    /// or null for the cases that reject the category for this model or build.
    /// </summary>
    public static IControlContainer ParseCatHandler(
      string handler,
      Category cat,
      IControlContainer container,
      string receiverModel,
      bool isMultiAnt)
    {
      // Model properties are rebuilt on every call from the raw model string; only their Name is
      // used below, with prefix tests for port handlers and exact comparisons for ModemTab and
      // Omega_mdm.
      Gnss.RcModels.RcModelProperties rcModel = Gnss.RcModels.RcModelPropertiesCreator.Create(receiverModel);

      switch (handler)
      {
        // Replaces the category with an empty container that keeps only the category name,
        // discarding the parsed controls.
        case "CustomTab":
          return new ControlContainer
          {
            Label = cat.Name,
            Content = null,
            Items = new List<object>()
          };
        // The prefix checks run in order and the first match wins; any model matching none of them
        // gets the disabled "modem not available" view.
        case "GSM_Port":
          // "TRIUMPH_1M" needs its own test because the underscore keeps it from matching the
          // "TRIUMPH1" prefix.
          if (rcModel.Name.StartsWith("TRIUMPH1") ||
              rcModel.Name.StartsWith("TRIUMPH_1M"))
          {
            return container;
          }
          if (rcModel.Name.StartsWith("ALPHA"))
          {
            // On ALPHA every control is passed through ReplaceThis with "/c/" and "/b/", and the
            // same container is returned.
            foreach (var c in container.GetControls())
              c.Value.ReplaceThis("/c/", "/b/");
            return container;
          }
          if (rcModel.Name.StartsWith("SIGMA"))
          {
            return container;
          }
          if (rcModel.Name.StartsWith("GISMORE"))
          {
            return container;
          }
            return ModemNotAvailable(cat, container); 
        case "UHF_Port":
        case "FH_Port":
          // For both TRIUMPH families only the "/par/modem/c/mode" control is disabled; the rest
          // of the port stays editable.
          if (rcModel.Name.StartsWith("TRIUMPH1") ||
              rcModel.Name.StartsWith("TRIUMPH_1M"))
          {
            foreach (var c in container.GetControls())
            {
              if (c.Key == "/par/modem/c/mode")
              {
                c.Value.Enabled = false;
              }
            }
            return container;
          }
          if (rcModel.Name.StartsWith("TRIUMPH2"))
          {
            foreach (var c in container.GetControls())
            {
              if (c.Key == "/par/modem/c/mode")
              {
                c.Value.Enabled = false;
              }
            }
            return container;
          }
          // ALPHA is rejected here, although it keeps its GSM port above after the "/c/" to "/b/"
          // rewrite.
          if (rcModel.Name.StartsWith("ALPHA"))
          {
            return ModemNotAvailable(cat, container);
          }
          if (rcModel.Name.StartsWith("SIGMA"))
          {
            // Same "/c/" to "/b/" rewrite as the GSM case, applied to every control of the port.
            foreach (var c in container.GetControls())
              c.Value.ReplaceThis("/c/", "/b/");
            return container;
          }
          return ModemNotAvailable(cat, container);
        case "TCPO_Numbers":
          return new TcpoControlContainer(container);
        case "Ant_Offsets":
          // GetControls yields key/value pairs, so when no control name contains "ant/id" the
          // default pair comes back with a null Value and the container is returned unchanged.
          var id =
              container.GetControls().FirstOrDefault(
                  c => c.Value.Name.Contains("ant/id"));

          var onId = id.Value;

          if (onId == null) return container;

          var currentAnts1 = container.Items.OfType<IControlContainer>().Select(item => item);

          if (currentAnts1 == null) return container;

          // Only the first child container holding an ArpL1OffsetsControl is wired, because of the
          // break; that control is then notified through OnAntChanged whenever the antenna id
          // control raises PropertyChanged.
          foreach (var ant in currentAnts1)
          {
            var antL1Offsets = ant.Items.OfType<ArpL1OffsetsControl>().Select(item => item).FirstOrDefault();
            if (antL1Offsets != null)
            {
              onId.PropertyChanged +=
                    antL1Offsets.OnAntChanged;
              break;
            } 
          }

          return container;
        case "ModemTab":
          {
            try
            {
              // Exact name matches, unlike the prefix tests above. For example, on "TRIUMPH2" the
              // tabs labelled "Modem c" and "Modem d" give null while "Modem a" is kept; on
              // "TRIUMPH_F1" only "Modem a" survives.
              if (rcModel.Name == "TRIUMPH2")
              {
                switch (container.Label)
                {
                  case "Modem d":
                  case "Modem c":
                    return null;
                }
                return container;
              }
              if (rcModel.Name == "TRIUMPH_F1")
              {
                if (container.Label == "Modem a")
                  return container;
                return null;
              }
            }
            catch (Exception e)
            {
              // A failure is written to the console and the container is returned unchanged.
              Console.Write(e);
            }
          }

          return container;
        case "Omega_mdm":
          return rcModel.Name == "OMEGA" || rcModel.Name == "TRIUMPH3" ? container : null;
        case "MultiAnt":
          return isMultiAnt ? container : null;
        case "DevelopVisible":
          return Config.Instance.Development ? container : null;
        case "DefaultHandler":
          return container;
        default:
          return container;
      }
    }

    /// <summary>
    /// Disables every control of the container and returns a new container with the category name.
    /// Its content is a two-row grid: the localized modem notice sits in the top row and the
    /// original content in the bottom row. Items of the new container start empty.
    /// </summary>
    private static IControlContainer ModemNotAvailable(IContainer cat, IControlContainer container)
    {
      foreach (var c in container.GetControls())
        c.Value.Enabled = false;

      var modemNotAvail =
          new ControlContainer
          {
            Label = cat.Name,
            Items = new List<object>()
          };
      var grid = new Grid();
      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      grid.Children.Add(new TextBlock { Text = LocalResources.Properties.Resources.ModemSetupString, Margin = new Thickness(10) });
      var contentPresenter = new ContentPresenter { Content = container.Content };
      grid.Children.Add(contentPresenter);
      Grid.SetRow(contentPresenter, 1);
      modemNotAvail.Content = grid;

      return modemNotAvail;
    }

    /// <summary>
    /// Applies a group-level handler and returns either the same container, restyled or hidden, or
    /// a new list or control built from it. The casts to ControlContainer require the container to
    /// be of that concrete type.
    /// </summary>
    public static IControlContainer ParseHandler(
      string handler,
		    IContainer group,
		    IControlContainer container,
      string receiverModel,
		    List<string> bltPorts)
    {
      switch (handler)
      {
        case "SessionsJobs":
          {
            // MaxHeight caps the visible list height: 300 here, 150 for the command and note
            // lists.
            var listContainer = new ListContainer { Label = @group.Name };
            listContainer.GroupList.MaxHeight = 300;
            // Builds 16 session entries, indexes 0 to 15, each initialised from the same template
            // container.
            for (var i = 0; i < 16; i++)
            {
              var sessionJob = new ParSessionsJobs();
              sessionJob.Init(container, i);
              listContainer.Add(sessionJob);
            }
            return listContainer;
          }
        case "SessionsCmds":
          {
            var listContainer = new ListContainer { Label = @group.Name };
            listContainer.GroupList.MaxHeight = 150;
            for (var j = 0; j < 16; j++)
            {
              var sessionCmd = new ParSessionsJobs();
              sessionCmd.Init(container, j);
              // Copies of the template controls with "/0" replaced by the entry index, so for j =
              // 3 a path ending in "/0" becomes "/3", and "#N" in labels and tooltips becomes "3".
              var replacedControls =
              ControlContainer.ReplaceControls(container.Items, "/0", "/" + j.ToString())
                              .ToList();
              foreach (var replacedControl in replacedControls)
              {
                if (replacedControl != null)
                {
                  replacedControl.Label = replacedControl.Label.Replace("#N", j.ToString());
                  // The tooltip must be a ControlToolTip, otherwise the cast throws.
                  var tt = (ControlToolTip)replacedControl.ToolTip;
                  tt.Description = tt.Description.Replace("#N",j.ToString());
                }
              }
              var item = new ControlContainer { Items = replacedControls, ItemsSource = replacedControls };
              listContainer.Add(item);
            }
            return listContainer;
          }
        case "Notes":
          {
            var listContainer = new ListContainer {Label = @group.Name};
            listContainer.GroupList.MaxHeight = 150;
            // Only 8 entries here, and the template index is "/1", so for j = 1 the paths stay the
            // same.
            for (var j = 0; j < 8; j++)
            {
							var sessionCmd = new ParSessionsJobs();
              sessionCmd.Init(container, j);
              var replacedControls =
              ControlContainer.ReplaceControls(container.Items, "/1", "/" + j.ToString())
                              .ToList();
              // The controls of each entry are laid out in one horizontal row; Items keeps the
              // controls themselves while ItemsSource holds only that row.
              var panel = new StackPanel {Orientation = Orientation.Horizontal};
              foreach (var replacedControl in replacedControls.Where(o => o != null))
              {
                replacedControl.Label = replacedControl.Label.Replace("#N", j.ToString());
                var tt = (ControlToolTip)replacedControl.ToolTip;
                tt.Description = tt.Description.Replace("#N",j.ToString());
                panel.Children.Add(new ContentPresenter {Content = replacedControl});
              }
              var item = new ControlContainer
                         {Items = replacedControls, ItemsSource = new List<object> {panel}};
              listContainer.Add(item);
            }
            return listContainer;
          }
        case "PortSer":
          {
            var listContainer = new ListContainer { Label = @group.Name };
            // Eight serial port entries, indexes 0 to 7, each built by ParPortSer from the same
            // container.
            for (var j = 0; j < 8; j++)
            {
              var portSer = new ParPortSer();
              portSer.Init(container, j);
              listContainer.Add(portSer);
            }
            return listContainer;
          }
        case "DatumControl":
          {
            var comboRtcm = new DatumControl();
            comboRtcm.Init(container);
            return comboRtcm;
          }
        case "RefPositionHandler":
          {
            var refPositionControl = new RefPositionHandler();
            refPositionControl.Init(container);
            return refPositionControl;
          }
        case "PositionHandler":
          {
            var positionHandler = new PositionHandler();
            positionHandler.Init(container, @group.Name);
            return positionHandler;
          }
        case "AntennaOffsetsHandler":
          {
            var antennaOffsetsHandler = new ArpL1OffsetsControl();
            antennaOffsetsHandler.Init(container, @group.Name);
            return antennaOffsetsHandler;
          }
        case "DefaultHandler":
          return container;
        case "BltB":
          // The Bluetooth and serial tabs stay in the tree and are only hidden with the
          // "Invisible" style when the matching device path is missing from bltPorts.
          var tabB = (ControlContainer)container;
          if (!bltPorts.Contains("/dev/blt/b"))
            tabB.Style = (Style)Resources["Invisible"];
          return container;
        case "BltA":
          var tabA = (ControlContainer)container;
          if (!bltPorts.Contains("/dev/blt/a"))
            tabA.Style = (Style)Resources["Invisible"];
          return container;
        case "BltSerB":
          var tabSerB = (ControlContainer)container;
          if (!bltPorts.Contains("/dev/ser/b"))
            tabSerB.Style = (Style)Resources["Invisible"];
          return container;
        case "BltSerE":
          var tabSerE = (ControlContainer)container;
          if (!bltPorts.Contains("/dev/ser/e"))
            tabSerE.Style = (Style)Resources["Invisible"];
          return container;
        case "BltHw":
          var tab = (ControlContainer)container;
          // The hardware tab is hidden only when no ports were reported at all.
          if (bltPorts.Count == 0)
            tab.Style = (Style)Resources["Invisible"];
          return container;
        case "Wrap":
          ((ControlContainer)container).Style = (Style)Resources["WrapGroup"];
          return container;
        case "Expand":
          ((ControlContainer)container).Style = (Style)Resources["ExpandGroup"];
          return container;
        case "EmptyGroup":
          ((ControlContainer)container).Style = (Style)Resources["EmptyGroup"];
          return container;
       case "WrapNoShared":
          ((ControlContainer)container).Style = (Style)Resources["WrapNoShared"];
          return container;
        case "ModemWithButton":
          try
          {
            // The model is upper-cased before the lookup; a null model throws here and the
            // exception is written to the console.
            var sModel = receiverModel.ToUpper();
            if (Gnss.Constants.ModemViaBluetooth.Contains(sModel))
              ((ControlContainer)container).Style = (Style)Resources["ModemWithButton"];
          }
          catch (Exception e)
          {
            Console.Write(e);
          }
          return container;
        // These three labels share one body, which hides the group on OMEGA or TRIUMPH3; the
        // comparison ignores case because the model is upper-cased first.
        case "LinkToSpecs":
        case "OmegaHide":
        case "OmegaHideHandler":
            var model = receiverModel.ToUpper();
            if (model == "OMEGA" || model == "TRIUMPH3")
                ((ControlContainer)container).Style = (Style)Resources["Invisible"];
            return container;
        case "OmegaVisHandler":
        	// The opposite of the case above: the group is shown only on OMEGA and TRIUMPH3. It
        	// reuses the model variable declared in that case's section.
        	model = receiverModel.ToUpper();
            if (model != "OMEGA" && model != "TRIUMPH3")
            ((ControlContainer)container).Style = (Style)Resources["Invisible"];
            return container;
        case "ExpandStack":
          ((ControlContainer)container).Style = (Style)Resources["ExpandStack"];
          return container;
    		case "TerrastarStationsHandler":
    			var terraStationHandler = new TerStationListControl();
    			terraStationHandler.Init(container, @group.Name);
    			return terraStationHandler;
    		case "TerrastarBeamHandler":
    			var terraBeamhandler = new TerrastarBeamControl();
    			terraBeamhandler.Init(container, @group.Name);
    			return terraBeamhandler;
    		case "ListHandler":
			      // Marks every control whose ParType is "list" so it is handled as a list value.
			      foreach (var control in container.GetControls().Values.Where(p => p.ParType == "list"))
				      control.IsList = true;
      			return container;
        case "Invisible":
          ((ControlContainer)container).Style = (Style)Resources["Invisible"];
          return container;
        case "DevelopVisible":
          var cc = (ControlContainer) container;
          // Hidden unless the configuration has Development turned on; ParseCatHandler drops the
          // container outright in the same case.
          if (!Config.Instance.Development)
            cc.Style = (Style) Resources["Invisible"];
          return container;
        default:
          return container;
      }
    }


    /// <summary>
    /// The last list element is taken as the dependent control and may be null if it is not a
    /// ControlBase. Every ControlBase whose Name equals DependentItem.MainItem then forwards
    /// PropertyChanged to it. With no DependentItem, nothing is subscribed. An empty list makes
    /// Last throw.
    /// </summary>
    public static void TuneDependentItem(List<object> controlBase, DependentControlBase control)
    {
      control.SetControlBase(controlBase.Last() as ControlBase);
      control.SetVisibility();

      var listener = from cb in controlBase where cb is ControlBase select cb;
      var caster = listener.Cast<ControlBase>();
      var filterer = from c in caster where control.DependentItem != null && c.Name == control.DependentItem.MainItem select c;
      foreach (var c in filterer)
      {
        c.PropertyChanged += control.MainPropertyChanged;
      }
    }

    /// <summary>
    /// Every list element must be a ControlBase or the Cast throws. The first control named Path
    /// becomes the renewed control, and the first control named ObsoletePath passes on its
    /// description and is attached as the obsolete control.
    /// </summary>
    public static void TuneRenewedItem(List<object> controlBase, RenewedItem renewedItem)
    {
      var renewedControlBase = new RenewedControlBase(renewedItem);
      ControlBase obsoleteControl = null;
      foreach (var c in from c in controlBase.Cast<ControlBase>() where c.Name == renewedItem.Path select c)
      {
        renewedControlBase.SetControlBase(c);
        renewedControlBase.SubcribeToValueChanged();
        break;
      } 
      foreach (var c in from c in controlBase.Cast<ControlBase>() where c.Name == renewedItem.ObsoletePath select c)
      {
        renewedItem.ObsoleteDescription = c.Description;
        obsoleteControl = c;
        renewedControlBase.SetObsoleteControl(obsoleteControl);
        break;
      } 

      // Removal happens after both loops because changing the list while it is being enumerated
      // would throw.
      if (obsoleteControl != null)
        controlBase.Remove(obsoleteControl);
    }
   
    /// <summary>
    /// The main control is found by name, and the condition text and value go on the last control
    /// of the list. For example, a main control labelled "Mode" with MainValue "on" gives "works if
    /// Mode is on".
    /// </summary>
    public static void HandleConditionItem(List<ControlBase> controlBases, ConditionItem conditionItem)
    {
      var controlBase = (from c in controlBases where conditionItem != null && c.Name == conditionItem.MainItem select c).FirstOrDefault();
      if (controlBase == null)
        return;

      var strcond = string.Format(CultureInfo.CurrentUICulture, "works if {0} is {1}", controlBase.Label, conditionItem.MainValue);
      controlBases.Last().Condition = strcond;
      controlBases.Last().ConditionValue = conditionItem.OwnValue;


      // The style is chosen from the resource key set by StyleGroupItem plus "WithHelp".
      // "DefaultComboBox" with an Equal condition gives "ComboBoxWithHelpEq". Other keys, or other
      // conditions, leave the style as it is.
      var style = controlBases.Last().Resource + "WithHelp";
      switch (style)
      {
        case "DefaultComboBoxWithHelp":
          if (conditionItem.Condition == NetFwBase.Condition.Equal)
            controlBases.Last().Style = (Style)Resources["ComboBoxWithHelpEq"];
          else if (conditionItem.Condition == NetFwBase.Condition.NotEqual)
            controlBases.Last().Style = (Style)Resources["ComboBoxWithHelpNotEq"];
          break;
        case "DefaultTextBoxWithHelp":
          if (conditionItem.Condition == NetFwBase.Condition.Equal)
            controlBases.Last().Style = (Style)Resources["TextBoxWithHelpEq"];
          else if (conditionItem.Condition == NetFwBase.Condition.NotEqual)
            controlBases.Last().Style = (Style)Resources["TextBoxWithHelpNotEq"];
          break;
        // The switch value ends in "WithHelp", so this label is never matched; a default text box
        // gets the not-equal style above.
        case "TextBoxWithHelpNotEq":
          if (conditionItem.Condition == NetFwBase.Condition.NotEqual)
            controlBases.Last().Style = (Style)Resources["TextBoxWithHelpNotEq"];
          break;
        case "WifiAccessPointsComboBoxWithHelp":
          if (conditionItem.Condition == NetFwBase.Condition.NotEqual)
            controlBases.Last().Style = (Style)Resources["WifiAccessPointsComboBoxWithHelpNotEq"];
          break;
      }
    }

    /// <summary>
    /// Does nothing unless groupItem is a HelpItem. The message has "&amp;quot;" turned back into a
    /// double quote and becomes the control's condition text.
    /// </summary>
    public static void HandleHelpItem(ControlBase control, object groupItem)
    {
      if (control == null)
        throw new ArgumentNullException("control");
      if (!(groupItem is HelpItem))
        return;

      var helpItem = (HelpItem)groupItem;

      control.Condition = helpItem.Message.Replace("&quot;", "\"");
      control.ConditionValue = helpItem.CheckValue;

      var style = control.Resource + "WithHelp"; 
      // Help items always use the not-equal variants, and only for the default combo box and text
      // box styles.
      switch (style)
      {
        case "DefaultComboBoxWithHelp":
            control.Style = (Style)Resources["ComboBoxWithHelpNotEq"];
          break;
        case "DefaultTextBoxWithHelp":
            control.Style = (Style)Resources["TextBoxWithHelpNotEq"];
          break;
      }
    }
  
    /// <summary>
    /// Wraps the control in an editable array with the item's Min and Max and puts it in place of
    /// the last panel item, which is expected to be that same control.
    /// </summary>
    public static void HandleEditableArrayItem(List<object> panelItems, EditableArrayItem item, ControlBase control)
	{
		var editableArrayControlBase = new EditableArrayControlBase(control) 
		                   			{	
                                            Style = (Style)Resources["EditableArray"], 
                                            Min = item.Min, 
                                            Max = item.Max
                                        };
		panelItems.Remove(panelItems.Last());
		panelItems.Add(editableArrayControlBase);
	}

    public static void HandleArrayIndexItem(List<object> panelItems, ArrayIndexItem arrayIndexItem)
    {
      EditableArrayControlBase editableArray = null;
        	// All panel items must be ControlBase for the Cast; if several editable arrays exist,
        	// the loop leaves the last one selected.
        	foreach (var item in panelItems.Cast<ControlBase>().Where(c => c is EditableArrayControlBase))
        	{
        		editableArray = item as EditableArrayControlBase;
        	}

      if (editableArray == null)
        return ;

    	var arrayIndexControlBase = new ArrayIndexControlBase(editableArray, arrayIndexItem);
    	// The last panel item is the index control tied to that array; without any editable array
    	// the method returns early and nothing is bound.
    	arrayIndexControlBase.SetControlBase(panelItems.Last() as ControlBase);
    	arrayIndexControlBase.SetVisibility();
    	arrayIndexControlBase.SubcribeToValueChanged();			
    }

    public static void HandleAvailValuesItem(List<ControlBase> controlBases, AvailValuesItem availItem)
    {
      // Two lookups by name: MainItem finds the control whose value drives the choices, and Path
      // finds the control that receives them. If either is missing, nothing is bound.
      var controlBase = (from c in controlBases where availItem != null && c.Name == availItem.MainItem select c).FirstOrDefault();
      if (controlBase == null)
        return;

    	var controlBaseAvailValues = new AvailValuesControlBase(availItem, controlBase);

        var c2Set = (from c in controlBases where availItem != null && c.Name == availItem.Path select c).FirstOrDefault();
        if (c2Set == null)
            return;

        c2Set.IsList = availItem.IsList;

        controlBaseAvailValues.SetControlBase(c2Set);
    	controlBaseAvailValues.SetVisibility();
    	controlBaseAvailValues.SubcribeToValueChanged();
    }

    /// <summary>
    /// Appends generated controls to the panel for the "PortOut" and "TCPStatIP" handlers; any
    /// other handler leaves the list unchanged.
    /// </summary>
    public static void HandleGroupItem(List<object> panelItems, NetFwBase.GroupItem item)
	{
      if (panelItems == null)
        throw new ArgumentNullException("items");
      if (item == null)
        throw new ArgumentNullException("item");
      
      string handler = item.Handler;

      switch(handler)
    	{
          case "PortOut":
    		{
    			ControlBase control = null;
    			// PortOut is built around the first panel item, or around null when the list is
    			// empty or that item is not a ControlBase.
    			if (panelItems.Count > 0)
    			{
    				control = panelItems[0] as ControlBase;
    			}
    			var portOut = new SingleConrols.PortOutput(item, control);
                panelItems.AddRange(portOut.GetBase().Cast<object>());
    			break;
    		}
          case "TCPStatIP":
    		{
          var tcpStatIp = new SingleConrols.TcpStatIP();
          panelItems.AddRange(tcpStatIp.GetBase().Cast<object>());
    			break;
    		}
    	}
	}

        /// <summary>
        /// Adjusts one control according to its handler. Model names are compared here exactly as
        /// passed, without the upper-casing ParseHandler applies.
        /// </summary>
        public static void HandleGroupItem(ControlBase control, FwParameter parameter, String handler, String model)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            switch (handler)
            {
                case "AntennaHandler":
                    {
                        control.Label = "Antenna type (for RTCM 2.x and 3.0)";
                        control.Style = (Style)Resources["DefaultComboBox"];
                        var path = Path.Combine("Resources", "antennas.db3");
                        try
                        {
                            // The antenna database is resolved as Resources\antennas.db3 beside
                            // the executing assembly; GetDirectoryName returns null for a root
                            // path, and then the control keeps its values.
                            string exePath = Path.GetDirectoryName((Assembly.GetExecutingAssembly().Location));
                            if (exePath == null) 
                                return;
	                        string[] antennaList = HubDbUtilities.GetAntennasType(Path.Combine(exePath, path));
    						// The list is assigned through the control's Dispatcher so the change
    						// runs on the thread that owns the control; read or lookup errors are
    						// only logged.
    						control.Dispatcher.Invoke(new Action(() =>
                            {
    							control.AvailableValues = antennaList.ToList();
                            }));
                        }
                        catch (Exception e)
                        {
                            Logger.TraceError(e);
                        }
                        break;
                    }
                case "MountPointHandler":
                    control.Style = (Style)Resources["DefaultComboBox"];
                    break;
                case "PushActionHandler":
                    control.Style = (Style)Resources["PushActionComboBox"];
                    break;
                case "OmegaHideHandler":
                    if (model == "OMEGA" || model == "TRIUMPH3")
                        control.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case "OmegaVisHandler":
                    if (model != "OMEGA" && model != "TRIUMPH3")
                        control.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Applies the named style and stores its key in Resource, which HandleConditionItem and
        /// HandleHelpItem later extend with "WithHelp" to pick a help style. A control without
        /// content becomes its own content.
        /// </summary>
        public static void StyleGroupItem(ControlBase control, String style)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            control.Style = (Style)Resources[style];
            control.Resource = style;
            if (control.Content == null)
                control.Content = control;
       }
    }
}
