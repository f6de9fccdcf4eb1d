// Stand-in for the POS back-office host. It signs a user in with the host data of a JSON file, creates the
// plug-in as the host does (new BiometricPlugin(), in an application domain whose configuration file is the
// host's), shows the tabs of its menu group in a window (a tab's control is created and its data loaded when
// the tab first opens) and tells each opened tab that it closed when the window closes. When asked to answer
// dialogs it plays the user: it fills and submits the forms it was given answers for, and closes every
// other dialog, keeping its text. It holds no licences and checks none.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Biometric.Back;
using Resto.BackApi.Core;
using Resto.BackApi.Core.Plugin;
using Resto.Data;
using MenuItem = Resto.BackApi.Core.MenuItem;

namespace BackOfficeHost
{
    /// <summary>The plug-in running in its own application domain.</summary>
    public sealed class BackOfficeHost : IDisposable
    {
        private readonly AppDomain _domain;
        private readonly HostSession _session;

        private BackOfficeHost(AppDomain domain, HostSession session)
        {
            _domain = domain;
            _session = session;
        }

        /// <summary>Signs <paramref name="login"/> in, starts the plug-in and shows its window with the
        /// first tab open. The plug-in reads its settings from <paramref name="configFile"/>.</summary>
        public static BackOfficeHost Start(string hostFile, string login, string configFile, bool answerDialogs)
        {
            // The host logs with NLog too. Under Mono its factory must be up in the host's own domain: else the
            // first NLog target a plug-in domain makes crashes the process once an unloaded plug-in domain had
            // used the XML serializer.
            _ = NLog.Config.ConfigurationItemFactory.Default;
            // The host's own folder, where the plug-in lies, also when a test runner copied this file.
            var location = new Uri(typeof(BackOfficeHost).Assembly.CodeBase).LocalPath;
            var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(location), ConfigurationFile = Path.GetFullPath(configFile) };
            var domain = AppDomain.CreateDomain("Biometric.Back", null, setup);
            try
            {
                var session = (HostSession)domain.CreateInstanceFromAndUnwrap(location, typeof(HostSession).FullName);
                session.Start(Path.GetFullPath(hostFile), login, answerDialogs);
                return new BackOfficeHost(domain, session);
            }
            catch
            {
                AppDomain.Unload(domain);
                throw;
            }
        }

        /// <summary>The tabs of the plug-in's menu group: "id: title".</summary>
        public string[] Tabs => _session.Tabs;

        /// <summary>The dialogs closed so far: "form: text".</summary>
        public string[] Dialogs => _session.Dialogs;

        /// <summary>Opens the tab and describes what it shows, one visible control a line.</summary>
        public string Open(string tabId) => _session.Open(tabId);

        /// <summary>Fills the fields ("name=text") of an opened tab and clicks its button (by name or caption).</summary>
        public void Click(string tabId, string button, params string[] fields) => _session.Click(tabId, button, fields);

        /// <summary>Runs a job in the plug-in's domain on the window's thread (its dialogs are answered);
        /// the job must capture nothing, and gets the argument.</summary>
        public string Run(Func<string, string> job, string argument = null) => _session.Run(job, argument);

        /// <summary>When a form of this type opens: fill these fields ("name=text") and click the button.</summary>
        public void Answer(string form, string[] fields, string button) => _session.Answer(form, fields, button);

        /// <summary>Waits until the user closes the window.</summary>
        public void WaitClosed() => _session.WaitClosed();

        /// <summary>Closes the window (each opened tab is told) and leaves the plug-in loaded, as the back office
        /// does before it ends its process.</summary>
        public void Close() => _session.Close();

        public void Dispose()
        {
            try
            {
                Close();
            }
            finally
            {
                AppDomain.Unload(_domain);
            }
        }
    }

    /// <summary>The host's side inside the plug-in's domain.</summary>
    public sealed class HostSession : MarshalByRefObject
    {
        private readonly ManualResetEventSlim _closed = new ManualResetEventSlim();
        private HostWindow _window;

        public void Start(string hostFile, string login, bool answerDialogs)
        {
            ServerSession.Open(hostFile, login);
            var plugin = new BiometricPlugin();
            plugin.SetAdapter(new HostAdapter());
            var group = plugin.MenuGroup;
            Exception failed = null;
            using (var shown = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        _window = new HostWindow(group, answerDialogs);
                        _window.FirstTabLoaded += () => shown.Set();
                        Application.Run(_window);
                    }
                    catch (Exception e)
                    {
                        // Under the test host's policy an exception would end this thread silently.
                        failed = e;
                        shown.Set();
                    }
                    _closed.Set();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                shown.Wait();
            }
            if (failed != null)
                throw new InvalidOperationException("The host's window did not start: " + failed);
        }

        public string[] Tabs => _window.Tabs;

        public string[] Dialogs => _window.Dialogs;

        public string Open(string tabId) => (string)_window.Invoke(new Func<string>(() => _window.Open(tabId)));

        public void Click(string tabId, string button, string[] fields) => _window.Invoke(new Action(() => _window.ClickButton(tabId, button, fields)));

        public string Run(Func<string, string> job, string argument) => (string)_window.Invoke(new Func<string>(() => job(argument)));

        public void Answer(string form, string[] fields, string button) => _window.Answer(form, fields, button);

        public void WaitClosed() => _closed.Wait();

        public void Close()
        {
            if (!_closed.IsSet)
                _window.Invoke(new Action(_window.Close));
            _closed.Wait();
        }

        public override object InitializeLifetimeService() => null;
    }

    internal sealed class HostAdapter : IPluginAdapter
    {
    }

    /// <summary>The host's window: a tab per menu item of the plug-in.</summary>
    internal sealed class HostWindow : Form
    {
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly Dictionary<TabPage, UserControl> _opened = new Dictionary<TabPage, UserControl>();
        private readonly List<string> _dialogs = new List<string>();
        private readonly Dictionary<string, (string[] Fields, string Button)> _answers = new Dictionary<string, (string[], string)>();
        private readonly HashSet<Form> _answered = new HashSet<Form>();

        public event Action FirstTabLoaded;

        public HostWindow(MenuGroup group, bool answerDialogs)
        {
            Text = group.Title;
            Size = new Size(1280, 860);
            foreach (var item in group.Items.OfType<MenuItem>())
                _tabs.TabPages.Add(new TabPage(item.Page.Title) { Name = item.Id, Tag = item.Page });
            _tabs.Selected += (s, e) => OpenTab(e.TabPage);
            Controls.Add(_tabs);
            Shown += (s, e) =>
            {
                OpenTab(_tabs.SelectedTab);
                FirstTabLoaded?.Invoke();
            };
            FormClosing += (s, e) =>
            {
                foreach (var opened in _opened)
                    ((PluginTabPageBase)opened.Key.Tag).Closed(opened.Value);
            };
            if (answerDialogs)
            {
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) => AnswerDialogs();
                timer.Start();
            }
        }

        public string[] Tabs => _tabs.TabPages.Cast<TabPage>().Select(t => $"{t.Name}: {t.Text}").ToArray();

        public string[] Dialogs
        {
            get
            {
                lock (_dialogs)
                    return _dialogs.ToArray();
            }
        }

        public string Open(string tabId)
        {
            var tab = _tabs.TabPages[tabId];
            _tabs.SelectedTab = tab;
            OpenTab(tab);
            return string.Join("\n", Describe(_opened[tab]));
        }

        public void ClickButton(string tabId, string button, string[] fields)
        {
            // A button clicks only while its tab shows.
            _tabs.SelectedTab = _tabs.TabPages[tabId];
            OpenTab(_tabs.SelectedTab);
            var tab = _opened[_tabs.SelectedTab];
            Fill(tab, fields);
            Find(tab, button).PerformClick();
        }

        // A button by its name, else by its caption.
        private static Button Find(Control root, string button) =>
            (Button)root.Controls.Find(button, true).SingleOrDefault() ?? All(root).OfType<Button>().First(b => b.Text == button);

        private static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        // Sets each named field ("name=text"): a check box takes true or false, a number box its value, any
        // other control the text.
        private static void Fill(Control root, string[] fields)
        {
            foreach (var field in fields)
            {
                var control = root.Controls.Find(field.Substring(0, field.IndexOf('=')), true).Single();
                var text = field.Substring(field.IndexOf('=') + 1);
                if (control is CheckBox box)
                    box.Checked = bool.Parse(text);
                else if (control is NumericUpDown number)
                    number.Value = decimal.Parse(text);
                else
                    control.Text = text;
            }
        }

        public void Answer(string form, string[] fields, string button)
        {
            lock (_answers)
                _answers[form] = (fields, button);
        }

        private void OpenTab(TabPage tab)
        {
            if (tab == null || _opened.ContainsKey(tab))
                return;
            var page = (PluginTabPageBase)tab.Tag;
            try
            {
                var control = page.CreateControl();
                _opened[tab] = control;
                control.Dock = DockStyle.Fill;
                tab.Controls.Add(control);
                page.LoadData(control);
            }
            catch (Exception e)
            {
                // The host shows a tab that failed in place of its content.
                var failed = new UserControl { Dock = DockStyle.Fill };
                failed.Controls.Add(new Label { Name = "Failed", Text = $"The tab failed: {e.GetType().Name}: {e.GetBaseException().Message}", Dock = DockStyle.Fill });
                _opened[tab] = failed;
                tab.Controls.Add(failed);
            }
        }

        private static IEnumerable<string> Describe(Control control)
        {
            foreach (Control child in control.Controls)
            {
                if (!child.Visible)
                    continue;
                if (child is DataGridView grid)
                {
                    yield return $"{child.GetType().Name} {child.Name}: {grid.Rows.Count} rows";
                    foreach (DataGridViewRow row in grid.Rows)
                        yield return "| " + string.Join(" | ", row.Cells.Cast<DataGridViewCell>().Select(c => c.Value)) + " |";
                }
                else if (!string.IsNullOrEmpty(child.Text))
                    yield return $"{child.GetType().Name} {child.Name}: {child.Text}";
                foreach (var line in Describe(child))
                    yield return line;
            }
        }

        // Plays the user: a form with answers gets them once and is closed if it stays open; any
        // other dialog is closed, and its text kept.
        private void AnswerDialogs()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f != this).ToList())
            {
                (string[] Fields, string Button) answer;
                bool known;
                lock (_answers)
                    known = _answers.TryGetValue(form.GetType().Name, out answer);
                if (known && _answered.Add(form))
                {
                    lock (_dialogs)
                        _dialogs.Add($"{form.GetType().Name}: {form.Text}");
                    Fill(form, answer.Fields);
                    // Clicked after this tick ends, so that the dialogs the click opens are answered too.
                    var button = Find(form, answer.Button);
                    BeginInvoke(new Action(button.PerformClick));
                    continue;
                }
                if (known || _answered.Contains(form))
                {
                    form.Close();
                    continue;
                }
                // A message box keeps its text in a field of its own.
                var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string ?? form.Text;
                lock (_dialogs)
                    _dialogs.Add($"{form.GetType().Name}: {text}");
                _answered.Add(form);
                form.Close();
            }
        }
    }
}
