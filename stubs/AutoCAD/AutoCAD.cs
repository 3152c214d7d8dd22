// AutoCAD 的替身（stand-in）：不是 AutoCAD，只有 IVYRibbon2010 调用到的成员，
// 以及一个命令行：像 NETLOAD 一样加载插件，从标准输入读取命令并执行。
// 不含任何 WPF 类型：Mono 没有 WPF。
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    //Ribbon 菜单模式一开始就已启用；置空即没有启用
    public static class RibbonServices
    {
        public static RibbonPaletteSet RibbonPaletteSet { get; set; } = new RibbonPaletteSet();
    }

    public class RibbonPaletteSet
    {
        public Autodesk.Windows.RibbonControl RibbonControl { get; } = new Autodesk.Windows.RibbonControl();
    }
}

namespace Autodesk.Windows
{
    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public bool IsActive { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonItem
    {
    }

    public class RibbonRowPanel : RibbonItem
    {
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonRowBreak : RibbonItem
    {
    }

    public class RibbonButton : RibbonItem
    {
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        //AutoCAD 中为 WPF 的 ImageSource
        public object Image { get; set; }
        public object CommandParameter { get; set; }
        public ICommand CommandHandler { get; set; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class DocumentCollection
    {
        /// <summary>
        /// This stub always has one document that is never null, whereas in AutoCAD this property
        /// is null when no drawing is open.
        /// </summary>
        public Document MdiActiveDocument { get; } = new Document();
    }

    public class Document
    {
        //字符串交给命令行，空格等同于回车
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // Unlike AutoCAD, which queues the string and runs it only after the current command
            // ends, this stub runs each space-separated word at once as a command name and ignores
            // the three flags.
            foreach (string name in command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                global::AutoCAD.CommandLine.Run(name);
            }
        }
    }
}

namespace AutoCAD
{
    using Autodesk.AutoCAD.Ribbon;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.Windows;

    public static class CommandLine
    {
        //已注册的命令，不区分大小写
        private static readonly Dictionary<string, MethodInfo> Commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        //mono AutoCAD.exe 插件.dll，然后每行输入一个命令
        public static void Main(string[] args)
        {
            IExtensionApplication application = Load(Assembly.LoadFrom(args[0]));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Run(line.Trim());
                }
                catch (System.Exception e)
                {
                    Console.WriteLine((e.InnerException ?? e).Message);
                }
            }
            application?.Terminate();
        }

        //如同 NETLOAD：初始化外部程序，登记各命令类的命令
        public static IExtensionApplication Load(Assembly plugin)
        {
            IExtensionApplication application = null;
            ExtensionApplicationAttribute extension = plugin.GetCustomAttribute<ExtensionApplicationAttribute>();
            if (extension != null)
            {
                application = (IExtensionApplication)Activator.CreateInstance(extension.Type);
                application.Initialize();
            }
            // Only types named by CommandClassAttribute are searched here; AutoCAD searches every
            // public type when the assembly declares none.
            foreach (CommandClassAttribute commandClass in plugin.GetCustomAttributes<CommandClassAttribute>())
            {
                foreach (MethodInfo method in commandClass.Type.GetMethods())
                {
                    CommandMethodAttribute command = method.GetCustomAttribute<CommandMethodAttribute>();
                    if (command != null)
                    {
                        Commands[command.GlobalName] = method;
                    }
                }
            }
            return application;
        }

        //在命令类的新实例上执行命令，然后打印 Ribbon
        public static void Run(string name)
        {
            Console.WriteLine("Command: " + name);
            MethodInfo method;
            if (!Commands.TryGetValue(name, out method))
            {
                Console.WriteLine("Unknown command \"" + name + "\".");
                return;
            }
            try
            {
                // A new instance is made for every call, while AutoCAD keeps one instance of a
                // command class per document.
                method.Invoke(Activator.CreateInstance(method.DeclaringType), null);
            }
            finally
            {
                PrintRibbon();
            }
        }

        //每行一个选项卡：标题、面板及其按钮文字
        private static void PrintRibbon()
        {
            List<RibbonTab> tabs = RibbonServices.RibbonPaletteSet.RibbonControl.Tabs;
            Console.WriteLine("Ribbon: " + tabs.Count + " tab(s)");
            foreach (RibbonTab tab in tabs)
            {
                string text = "  " + tab.Title;
                foreach (RibbonPanel panel in tab.Panels)
                {
                    text += " | " + panel.Source.Title + ":";
                    foreach (RibbonItem row in panel.Source.Items)
                    {
                        foreach (RibbonItem item in ((RibbonRowPanel)row).Items)
                        {
                            RibbonButton button = item as RibbonButton;
                            text += button == null ? "" : " " + button.Text;
                        }
                    }
                }
                Console.WriteLine(text);
            }
        }
    }
}
