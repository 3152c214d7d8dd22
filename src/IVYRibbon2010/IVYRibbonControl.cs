/*
 * Builds AutoCAD ribbon tabs from XML files when the IVY command is entered, and removes them with
 * UnInitIVYRibbon. IVY reads a value under HKLM and continues only if it is "c". It then treats
 * each subfolder of the shared Ribbon folder as a source and writes a default ribbon.xml there if
 * one is missing. Each child of the Ribbon root becomes a tab, each child of a tab becomes a
 * panel, and each child of a panel becomes a button. Every tab gets the same Id, which is how
 * removal finds them, and each button click goes through RibbonCommandHandler to the active
 * drawing.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Windows;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices;
using System.Windows;
using System.Xml;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Media;


[assembly: ExtensionApplication(typeof(FenvoBex.InitRibbonnApplication))]
[assembly: CommandClass(typeof(FenvoBex.AddRibbonPanel))]
[assembly: CommandClass(typeof(FenvoBex.RibbonCommandHandler))]

namespace FenvoBex
{
    //实现IExtensionApplication接口的外部程序自动加载类
    public class InitRibbonnApplication : IExtensionApplication
    {
        //添加选项卡使用到的标签号
        private const string IVYRIBBON_TAB_1 = "IVYRIBBON_TAB_1";

        /// <summary>
        /// Nothing is built at load time; tabs appear only after the IVY command runs.
        /// </summary>
        public void Initialize()
        {
        }

        public void Terminate()
        {
        }
    }

    /// <summary>
    /// Holds both commands plus the chain AddRibbon → AddSoftRibbon → AddPanel → AddButton, which
    /// turns the XML levels into tab, panel and button objects.
    /// </summary>
    public class AddRibbonPanel
    {
        //添加选项卡使用到的标签号
        private const string IVYRIBBON_TAB_1 = "IVYRIBBON_TAB_1";

        //输入命令IVY,启动常青藤CAD插件
        [CommandMethod("IVY")]
        public void InitIVYRibbon()
        {
            string str;
            RegistryKey reg = Registry.LocalMachine;
            RegistryKey regSec = reg.OpenSubKey("SOFTWARE\\常青藤工作室\\常青藤辅助工具系统");
            // Without the key, IVY quietly does nothing.
            if (regSec == null)
            {
                return;
            }
            // An absent "class" value defaults to "a", which never passes the check below.
            str = regSec.GetValue("class", "a").ToString();
            str = str.ToLower();
            // The value is lowercased first, so "C" is accepted too.
            if (str == "c")
            {
                this.AddRibbon();
            }
        }

        //输入命令UnInitIVYRibbon,删除常青藤菜单
        [CommandMethod("UnInitIVYRibbon")]
        public void UnInitIVYRibbon()
        {
            this.RemoveRibbon();
        }

        //添加菜单
        private void AddRibbon()
        {
            //常青藤菜单配置文件目录
            string ribbonLocation = this.GetRibbonConfigPath();
            DirectoryInfo d = new DirectoryInfo(ribbonLocation);

            // Only the immediate subfolders are used, and files sitting directly in the Ribbon
            // folder are ignored. Each subfolder adds its own tabs.
            DirectoryInfo[] directories = d.GetDirectories("*");
            foreach (DirectoryInfo directory in directories)
            {
                AddSoftRibbon(directory.FullName);
            }
        }

        //删除常青藤菜单
        private void RemoveRibbon()
        {
            //CAD不是菜单式启动时，没有常青藤选项卡，返回
            if (RibbonServices.RibbonPaletteSet == null)
            {
                // If there is no ribbon palette set, no tabs could have been added, so there is
                // nothing to remove.
                return;
            }
            //Ribbon整体控制对象
            RibbonControl ribCon = RibbonServices.RibbonPaletteSet.RibbonControl;
            //删除常青藤选项卡，循环次数=当前选项卡页数
            for (int i = 0; i < ribCon.Tabs.Count; i++)
            {
                // Matching is by Id alone, so every tab created by AddSoftRibbon is removed,
                // whatever its title.
                if (ribCon.Tabs[i].Id.Equals(IVYRIBBON_TAB_1))
                {
                    ribCon.Tabs.RemoveAt(i);
                    // After RemoveAt, the next tab shifts into index i, and stepping back makes
                    // the loop check it. For tabs [A, IVY, IVY], removing index 1 sets i to 0, so
                    // the loop checks index 1 again and finds the second IVY tab.
                    i--;
                }
            }
        }


        //添加 常青藤-辅助 菜单配置
        private void SaveConfig(string strRibbonLocation)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The declaration is appended before the root, so it heads the saved file.
            XmlNode node = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlDoc.AppendChild(node);

            XmlElement xmlRoot = xmlDoc.CreateElement("", "Ribbon", "");
            xmlDoc.AppendChild(xmlRoot);

            // Element names double as titles: the tab, panel and button titles are taken from
            // these names when the file is read back. The nesting is Ribbon > tab > panel > button
            // > Name/Description/Command/Image.
            XmlElement xmlRibbonTab = xmlDoc.CreateElement("", "常青藤-辅助", "");
            XmlElement xmlPanelFormat = xmlDoc.CreateElement("", "格式", "");
            {
                XmlElement xmlButtonFormatText = xmlDoc.CreateElement("", "文本移动居中", "");
                XmlElement xmlButtons = xmlDoc.CreateElement("", "Name", "");
                xmlButtons.InnerText = "文本移动居中";
                xmlButtonFormatText.AppendChild(xmlButtons);

                xmlButtons = xmlDoc.CreateElement("", "Description", "");
                xmlButtons.InnerText = "将单行文本移动到矩形区域中心";
                xmlButtonFormatText.AppendChild(xmlButtons);

                xmlButtons = xmlDoc.CreateElement("", "Command", "");
                xmlButtons.InnerText = "YLT_WBYDJZ";
                xmlButtonFormatText.AppendChild(xmlButtons);

                xmlButtons = xmlDoc.CreateElement("", "Image", "");
                xmlButtons.InnerText = "YLT_WBYDJZ.bmp";
                xmlButtonFormatText.AppendChild(xmlButtons);

                xmlPanelFormat.AppendChild(xmlButtonFormatText);

                xmlButtonFormatText = xmlDoc.CreateElement("", "文本复制居中", "");
                xmlButtons = xmlDoc.CreateElement("", "Name", "");
                xmlButtons.InnerText = "文本复制居中";
                xmlButtonFormatText.AppendChild(xmlButtons);

                xmlButtons = xmlDoc.CreateElement("", "Description", "");
                xmlButtons.InnerText = "将单行文本复制到矩形区域中心";
                xmlButtonFormatText.AppendChild(xmlButtons);

                xmlButtons = xmlDoc.CreateElement("", "Command", "");
                xmlButtons.InnerText = "YLT_WBFZJZ";
                xmlButtonFormatText.AppendChild(xmlButtons);

                xmlButtons = xmlDoc.CreateElement("", "Image", "");
                xmlButtons.InnerText = "YLT_WBFZJZ.bmp";
                xmlButtonFormatText.AppendChild(xmlButtons);

                xmlPanelFormat.AppendChild(xmlButtonFormatText);
            }
            xmlRibbonTab.AppendChild(xmlPanelFormat);
            xmlRoot.AppendChild(xmlRibbonTab);
            // The file is written into the same folder that AddSoftRibbon loads from immediately
            // afterwards.
            xmlDoc.Save(strRibbonLocation + "\\ribbon.xml");
        }

        /// <summary>
        /// 添加Ribbon菜单
        /// </summary>
        /// <param name="strRibbonLocation">Ribbon菜单配置文件路径</param>
        private void AddSoftRibbon(string strRibbonLocation)
        {
            //判断CAD是否是菜单式启动，不是的话，返回
            if (RibbonServices.RibbonPaletteSet == null)
            {
                // This check sits inside the per-folder method, so the message appears once for
                // each subfolder.
                System.Windows.MessageBox.Show("AutoCAD的Ribbon菜单模式没有启用，无法加载常青藤Ribbon菜单！", "无法加载", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            //Ribbon整体控制对象
            RibbonControl ribCon = RibbonServices.RibbonPaletteSet.RibbonControl;



            //配置文件不存在时，生成 常青藤-辅助 菜单配置
            if (!File.Exists(strRibbonLocation + "\\ribbon.xml"))
            {
                SaveConfig(strRibbonLocation);
            }
            //读取配置文件  
            XmlDocument xpDoc = new XmlDocument();
            xpDoc.Load(strRibbonLocation + "\\ribbon.xml");
            // The root element must be named Ribbon, and each of its children becomes one tab.
            XmlNodeList tabList = xpDoc.SelectSingleNode("Ribbon").ChildNodes;
            foreach (XmlNode tabnode in tabList)
            {
                //每行一个选项卡
                XmlElement tab = (XmlElement)tabnode;
                RibbonTab ribTab = new RibbonTab();
                ribTab.Title = tab.Name;
                // Every tab shares this Id, which is what RemoveRibbon relies on.
                ribTab.Id = IVYRIBBON_TAB_1;
                ribCon.Tabs.Add(ribTab);
                // Each tab is made active right after it is added to the control.
                ribTab.IsActive = true;

                //添加每个选项卡内的面板
                AddPanel(ribTab, tab, strRibbonLocation);
            }
        }

        /// <summary>
        /// 返回选项卡内的面板Xml
        /// </summary>
        /// <param name="ribTab"></param>
        /// <param name="xmlTab">选项卡xml</param>
        /// <param name="strRibbonLocation">图片路径</param>
        private void AddPanel(RibbonTab ribTab, XmlElement xmlTab, string strRibbonLocation)
        {
            XmlNodeList panelList = xmlTab.ChildNodes;
            foreach (XmlNode panelNode in panelList)
            {
                //每行一个面板
                XmlElement panel = (XmlElement)panelNode;

                //添加面板
                RibbonPanelSource ribPanelSource = new RibbonPanelSource();
                // The panel title is the XML element's name.
                ribPanelSource.Title = panel.Name;

                RibbonPanel newPanel = new RibbonPanel();
                newPanel.Source = ribPanelSource;
                ribTab.Panels.Add(newPanel);


                //面板添加Button
                AddButton(ribPanelSource, panel, strRibbonLocation);
            }
        }

        /// <summary>
        /// 返回面板内Button的Xml集合
        /// </summary>
        /// <param name="ribPanelSource"></param>
        /// <param name="xmlPanel">面板Xml</param>
        /// <param name="strRibbonLocation">图片路径</param>
        private void AddButton(RibbonPanelSource ribPanelSource, XmlElement xmlPanel, string strRibbonLocation)
        {
            // Each child of the panel element must be a button element with Command, Description
            // and Image children. The cast and the InnerText reads below depend on it.
            XmlNodeList xnl = xmlPanel.ChildNodes;

            //为每个行数据添加一个RibbonRowPanel
            RibbonRowPanel rrPanel = new RibbonRowPanel();
            //每个面板添加行
            ribPanelSource.Items.Add(rrPanel);

            int count = 0;

            foreach (XmlNode xn in xnl)
            {
                //每行一个按钮内容
                XmlElement xe = (XmlElement)xn;

                // A new row panel starts before every third button. For seven buttons, indexes
                // 0–2, 3–5 and 6 give rows of 3, 3 and 1.
                if ((count % 3 == 0) && (count != 0))
                {
                    rrPanel = new RibbonRowPanel();
                    //每个面板添加行
                    ribPanelSource.Items.Add(rrPanel);
                }

                //为每个模块添加新按钮
                RibbonButton newButton = new RibbonButton();
                // The caption is the element's name; the Name child is not read.
                newButton.Text = xe.Name;
                newButton.ShowText = true;
                newButton.GroupName = xe.Name;

                //获取按钮对应的命令
                XmlElement xei = (XmlElement)xe.SelectSingleNode("Command");
                // The trailing space ends the command at the command line when the string is sent.
                newButton.CommandParameter = xei.InnerText + " ";

                //获取按钮说明文字
                xei = (XmlElement)xe.SelectSingleNode("Description");
                newButton.Description = xei.InnerText + " ";

                //获取对应图标文件名，加上图片路径
                xei = (XmlElement)xe.SelectSingleNode("Image");
                // The image file name is resolved against the same folder as ribbon.xml. If the
                // file is missing, the button simply has no image.
                string image = strRibbonLocation + "\\" + xei.InnerText;
                if (File.Exists(image))
                {
                    newButton.Image = new BitmapImage(new Uri(image));
                }

                // Each button gets its own handler, which reads the command from the button it is
                // given.
                newButton.CommandHandler = new RibbonCommandHandler();

                //每个面板行添加按钮
                rrPanel.Items.Add(newButton);
                // A row break after each button stacks the buttons vertically within the row.
                rrPanel.Items.Add(new RibbonRowBreak());

                count++;
            }
        }


        /// <summary>
        /// Ribbon菜单配置文件路径
        /// </summary>
        /// <returns></returns>
        private string GetRibbonConfigPath()
        {
            string strConfigPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            // The result ends with a backslash and is used as the folder whose subfolders are
            // scanned.
            strConfigPath += @"\IvySoft Share\Ribbon\";
            return strConfigPath;
        }
    }


    /// <summary>
    /// The command object for every ribbon button; it turns a click into command-line input.
    /// </summary>
    class RibbonCommandHandler : ICommand
    {
        //总是返回TRUE，表示此按钮总是可用的
        public bool CanExecute(object parameter)
        {
            return true;
        }

        // CanExecuteChanged 为事件接口，此按钮并不使用它
        public event EventHandler CanExecuteChanged;

        //当按钮按下时，会执行公共属性中定义的宏
        public void Execute(object parameter)
        {
            // Execute expects the clicked RibbonButton as its parameter. Anything else is ignored.
            RibbonButton button = parameter as RibbonButton;
            if (button != null)
            {
                // The stored command text, with its trailing space, is sent to the active
                // document. The flags activate the document, do not wrap up an inactive one, and
                // echo the command.
                Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.
                    MdiActiveDocument.SendStringToExecute((string)button.CommandParameter, true, false, true);
            }
        }
    }
}
