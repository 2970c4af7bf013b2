/*
 * Builds this driver's menu bar on top of AbstractMainMenu. The File menu drops its save and
 * recall entries, View gains Refresh, and a plain "Utility" menu gets upgrade-options and
 * core-replacement items. An "Option Reset" item is added only for service use. Help is created
 * last. CreateUtilityMiniMenu appends to mMainMenu, so the Utility menu's place in that list
 * follows the order of the Create calls in the constructor. MenuList hands out that same list, not
 * a copy.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Common.Sfp.Ivi;
using Agilent.ModularInstruments.Core.SharedSfp;
using Agilent.MimeVia.ModuleDriver.TRxModule.Sfp.Properties;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Sfp
{
	public class MainMenu : AbstractMainMenu
	{
		private readonly MainInstrument mInstr;

		public MainMenu(GenericInstrument theGenericInstrument, MainInstrument theMainInstrument) : base(theGenericInstrument, theMainInstrument)
		{
			mInstr = theMainInstrument;

			//Modify	File menu		
			MenuItem fileMenu = CreateFileMenu();
			RemoveMenuItem(fileMenu, ActionCommonItemTags.SaveInstrumentState);
			RemoveMenuItem(fileMenu, ActionCommonItemTags.RecallInstrumentState);
			RemoveMenuItem(fileMenu, ActionCommonItemTags.Save);
		
			//View
			MenuItem viewMenu = CreateViewMenu();
			MenuItem refreshMenu = GetNewMenuItem(Agilent.ModularInstruments.Common.Sfp.Properties.Resources.mainMenuViewRefresh, NO_ELIPSIS, ActionCommonItemTags.Refresh);
			viewMenu.Items.Add(refreshMenu);

			// Utility
			MenuItem utilityMenu = CreateUtilityMiniMenu();
			utilityMenu.Items.Add(GetNewMenuItem(Resources.MenuUtilityUpgradeOptions, ELIPSIS, ActionItemTags.MenuUtilityUpgradeOptions));
			utilityMenu.Items.Add(GetNewMenuItem(Resources.MenuUtilityCoreReplacement, ELIPSIS, ActionItemTags.MenuUtilityChangeCoreModule));

			// NOTE: there's no accompanying action per se in the menu, but do *not* publish this to the users - it's for expert debugging
			IDriverWrapper driver = mInstr.Driver as IDriverWrapper;
			// The default "0" keeps Option Reset hidden when the Service option is not set; a
			// driver that is not an IDriverWrapper never shows it.
			if (driver != null && AbstractDriverWrapper.ParseBoolean(driver.GetAdvancedOption("Service", "0")))
				utilityMenu.Items.Add(GetNewMenuItem("Option Reset", ELIPSIS, ActionItemTags.MenuUtilityOptionReset));

			//Help
			CreateHelpMenu();
		}
		protected MenuItem CreateUtilityMiniMenu()
		{
			MenuItem utilityMenu = new MenuItem();
			utilityMenu.Header = "Utility";
			mMainMenu.Add(utilityMenu);
			return utilityMenu;
		}
		


		public List<MenuItem> MenuList
		{
			get { return mMainMenu; }
		}
	}
}
