/*
 * Starts the application as a single, hidden instance. The window's constructor sets the default
 * thread culture to en-US, ends every other process running under this assembly's name, configures
 * the logger, builds a GSNortaren object from an XML file name, and then minimizes and hides
 * itself. Resources lazily builds one ResourceManager over this assembly's embedded resources and
 * keeps an optional culture in a static field.
 */
using System.Globalization;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Threading;

namespace GS.NORTAREN
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// All startup work happens in this constructor, in a fixed order: culture first, then
        /// other instances are removed, then the window is initialized, the logger is set before
        /// GSNortaren is constructed, and the window is hidden last.
        /// </summary>
        public MainWindow()
        {
            //글로벌 설정 영문기준으로 변경
            if (Thread.CurrentThread.CurrentCulture.Name != "en-US")
            {
                // Runs only when the current thread's culture name is not exactly "en-US"; the
                // same instance becomes the default for both formatting and UI resources.
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
            }

            //현재 Process의 PID를 제외한 프로그램을 Kill
            Process[] processes = Process.GetProcessesByName(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
            // Processes are matched by the executing assembly's name and the current one is
            // excluded by Id, so a new launch replaces a running instance instead of giving way to
            // it.
            Process current = Process.GetCurrentProcess();
            foreach (Process p in processes)
            {
                if (p.Id != current.Id)
                    p.Kill();
            }

            InitializeComponent();

            //로그
            Jalvatec.GS.Logger.Log.SetLogger("NORTAREN");
            GSNortaren gsNortaren = new GSNortaren("GS.NORTAREN.xml");

            // Minimizing, dropping the taskbar button and hiding leave the process running with no
            // visible window.
            this.WindowState = WindowState.Minimized;
            this.ShowInTaskbar = false;
            this.Hide();
        }
    }
}

namespace GS.NORTAREN.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   캐시된 ResourceManager 인스턴스를 반환합니다. 이 클래스에서 사용합니다.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // Created on the first read and then reused; the base name must match the
                    // embedded resource name inside this assembly for any lookup to succeed.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GS.NORTAREN.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   이 리소스를 사용하여 현재 스레드의 현재 문화권을 재정의합니다.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                // Kept in a static field, so a value set here is seen by every caller of this
                // class in the process.
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}
