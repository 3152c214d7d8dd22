/*
 * Tests that the plugin's ribbon commands, run through the stub command line, add and remove the
 * right tabs. All tests share the stub's static Tabs list, so they sit in one class, and each test
 * starts by loading the plugin and emptying that list. The last test writes under
 * HKEY_LOCAL_MACHINE and deletes the key again.
 */
using System.Collections.Generic;
using System.Linq;
using AutoCAD;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Windows;
using FenvoBex;
using Microsoft.Win32;
using Xunit;

namespace IVYRibbon2010.Tests
{
    //各测试共用替身的 Ribbon，放在同一个测试类中依次执行
    public class RibbonTests
    {
        private const string RegistryPath = "SOFTWARE\\常青藤工作室\\常青藤辅助工具系统";

        private readonly List<RibbonTab> tabs = RibbonServices.RibbonPaletteSet.RibbonControl.Tabs;

        public RibbonTests()
        {
            CommandLine.Load(typeof(AddRibbonPanel).Assembly);
            // xUnit builds a new class instance for each test, so every test starts with an empty
            // ribbon; Load runs again each time and only overwrites commands already registered
            // under the same name.
            tabs.Clear();
        }

        private void AddTabs(params string[] ids)
        {
            foreach (string id in ids)
            {
                tabs.Add(new RibbonTab { Title = id, Id = id });
            }
        }

        [Fact]
        public void UnInitIVYRibbonRemovesEveryIvyTabAndKeepsTheOthers()
        {
            // The repeated ivy tabs, one of them at the end of the list, check that every copy is
            // removed, not just the first.
            AddTabs("ACAD", "IVYRIBBON_TAB_1", "IVYRIBBON_TAB_1", "PLUGINS", "IVYRIBBON_TAB_1");

            CommandLine.Run("UnInitIVYRibbon");

            Assert.Equal(new[] { "ACAD", "PLUGINS" }, tabs.Select(tab => tab.Id));

            //Ribbon 菜单模式没有启用时，不出错
            RibbonPaletteSet paletteSet = RibbonServices.RibbonPaletteSet;
            RibbonServices.RibbonPaletteSet = null;
            try
            {
                new AddRibbonPanel().UnInitIVYRibbon();
            }
            finally
            {
                RibbonServices.RibbonPaletteSet = paletteSet;
            }
        }

        [Fact]
        public void PressedButtonSendsItsCommandToTheActiveDrawing()
        {
            AddTabs("IVYRIBBON_TAB_1");
            RibbonButton button = new RibbonButton { CommandParameter = "UnInitIVYRibbon ", CommandHandler = new RibbonCommandHandler() };

            // A bare string as the parameter runs nothing, since the single tab is still there
            // afterwards.
            button.CommandHandler.Execute("UnInitIVYRibbon ");
            Assert.Single(tabs);

            // Passing the button makes the handler send its CommandParameter, which the stub runs
            // at once, so the tab is gone.
            button.CommandHandler.Execute(button);
            Assert.Empty(tabs);
        }

        [Fact]
        public void IvyAddsNoTabWithoutClassC()
        {
            // IVY must add no tab, both with the key absent and with class set to a; the finally
            // block deletes the key again even if the second run throws.
            Registry.LocalMachine.DeleteSubKeyTree(RegistryPath, false);
            CommandLine.Run("IVY");

            try
            {
                Registry.LocalMachine.CreateSubKey(RegistryPath).SetValue("class", "a");
                CommandLine.Run("IVY");
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(RegistryPath, false);
            }
            Assert.Empty(tabs);
        }
    }
}
