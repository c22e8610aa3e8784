/*
 * Keeps configured external programs running from a hidden, tray-only form. The constructor loads
 * Config.xml into a list of ProcessConfig entries, then starts a timer whose CheckProcess
 * relaunches each program that is not running. A program restarts at once, or, if it has
 * schedules, only when a listed start time of today has passed since its last start. The tray
 * menu's exit handler stops the timer, kills the running children and ends the application.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Configuration;
using System.Collections.Generic;
using System.Text;
using System.Security;

namespace PBCall
{
    
    public partial class MainForm : Form
    {
        private System.Timers.Timer checkProcessTimer;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// Read on the timer's thread-pool thread and on the UI thread when exiting.
        /// </summary>
        private List<ProcessConfig> _lstProc;
        private IContainer components = null;
        /// <summary>
        /// Default in milliseconds, replaced from Config.xml before the timer is created.
        /// </summary>
        private int timerInterval = 1000;
        /// <summary>
        /// Default log path, still in use if reading Config.xml fails before LogPath is set.
        /// </summary>
        private string logFile = @"C:\Smart\Temp\PBCall_log.txt";

        public MainForm()
        {
            InitializeComponent();
            // The tray icon must exist before fillProcessList, whose failure path disposes it.
            SetUpTrayIcon();
            // Must precede timer creation: it sets timerInterval and fills _lstProc, which
            // CheckProcess iterates.
            fillProcessList();

            //Cria o temporizador
            checkProcessTimer = new System.Timers.Timer(timerInterval);
            // Elapsed fires repeatedly on a thread-pool thread, not on the UI thread.
            checkProcessTimer.Elapsed += new System.Timers.ElapsedEventHandler(CheckProcess);
            checkProcessTimer.Start();
        }

        private void fillProcessList()
        {
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml("Config.xml");

                // TimerInterval is given in seconds, so 5 becomes 5000 ms.
                timerInterval = Convert.ToInt32(ds.Tables["Configuracoes"].Rows[0]["TimerInterval"]) * 1000;
                logFile = (string)ds.Tables["Configuracoes"].Rows[0]["LogPath"];

                _lstProc = new List<ProcessConfig>();
                foreach (DataRow drPC in ds.Tables["Config"].Rows)
                {
                    ProcessConfig pc = new ProcessConfig();

                    // A missing column or an empty (DBNull) value throws here and ends the
                    // application through the catch below.
                    pc.user = (string)drPC["User"];
                    pc.pass = (string)drPC["Pass"];
                    pc.func = (string)drPC["Func"];
                    pc.customArgs = (string)drPC["CustomArgs"];
                    pc.processPath = (string)drPC["ProcessPath"];
                    pc.processUser = (string)drPC["ProcessUser"];
                    pc.processPass = (string)drPC["ProcessPass"];
                    pc.processDomain = (string)drPC["ProcessDomain"];

                    List<ProcessSchedule> lst = null;

                    // ReadXml links nested elements through generated Config_Id and Schedules_Id
                    // columns. With no Schedules table, the array is empty and processSchedule
                    // stays null, which means run continuously.
                    DataRow[] drs = ds.Tables["Schedules"]?.Select("Config_Id=" + Convert.ToString(drPC["Config_Id"])) ?? new DataRow[0];
                    if (drs.Length > 0)
                    {
                        // Only the first Schedules row of a Config is used.
                        Int32 id = Convert.ToInt32(drs[0]["Schedules_Id"]);

                        drs = ds.Tables["Schedule"].Select("Schedules_Id=" + Convert.ToString(id));

                        foreach (DataRow drS in drs)
                        {
                            // Created lazily, so a Schedules element without Schedule children
                            // also leaves processSchedule null.
                            if (lst == null)
                                lst = new List<ProcessSchedule>();

                            ProcessSchedule ps = new ProcessSchedule();

                            ps.StartTime = (string)drS["StartTime"];
                            lst.Add(ps);
                        }

                        if (lst != null)
                            pc.processSchedule = lst;
                    }

                    _lstProc.Add(pc);
                }
            }
            catch (Exception ex)
            {
                // Any load failure is logged, shown, and the process exits with code 1.
                saveLog(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - Falha ao criar lista de processos: " + ex.Message);
                MessageBox.Show("Falha ao iniciar a aplicação. A aplicação será encerrada.", "ATENÇÃO!");
                notifyIcon.Dispose();
                Environment.Exit(1);
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void CheckProcess(object sender, System.Timers.ElapsedEventArgs e)
        {
            foreach (ProcessConfig config in _lstProc)
            {
                // A program is relaunched only if it was never started or its last instance has
                // exited.
                if (config.proc == null || config.proc.HasExited)
                {
                    if (config.processSchedule != null)
                    {
                        // On the first check, due times earlier today are skipped. Started at
                        // 10:30, an "08:00" entry next runs tomorrow.
                        if (config.lastExecution == DateTime.MinValue)
                            config.lastExecution = DateTime.Now;

                        DateTime planDate = DateTime.Now;

                        foreach (ProcessSchedule schedule in config.processSchedule)
                        {
                            // Reads hours from characters 0-1 and minutes from 3-4, so "14:05"
                            // gives 14:05:00 today.
                            planDate = new DateTime(planDate.Year, planDate.Month, planDate.Day, Convert.ToInt32(schedule.StartTime.Substring(0, 2)), Convert.ToInt32(schedule.StartTime.Substring(3, 2)), 0);
                            // With lastExecution at 13:00 and a tick at 14:05:01, 14:05:00
                            // qualifies. lastExecution becomes 14:05:01, so later ticks skip it.
                            if (planDate <= DateTime.Now && planDate > config.lastExecution) 
                            {
                                config.lastExecution = DateTime.Now;
                                startProcess(config);
                            }
                        }
                    }
                    else
                        startProcess(config);
                }
            }
        }

        private bool startProcess(ProcessConfig config)
        {
            try
            {
                if (config.processPath.Trim() == String.Empty)
                {
                    saveLog("Configuração inválida. Caminho (ProcessPath) não definido.");
                    return false;
                }

                StringBuilder args = new StringBuilder();

                // Example: func "REL", customArgs "X=1", user "u", pass "p" gives "FUNC=REL X=1
                // UID=u,PWD=p".
                if (config.func != null && config.func != String.Empty)
                {
                    args.Append("FUNC=");
                    args.Append(config.func);
                    args.Append(" ");
                }

                if (config.customArgs != null && config.customArgs != String.Empty)
                {
                    args.Append(config.customArgs);
                }

                // Credentials are appended only when both user and password are non-empty.
                if (config.user != null && config.user != String.Empty && config.pass != null && config.pass != String.Empty)
                {
                    args.Append(" UID=");
                    args.Append(config.user);
                    args.Append(",PWD=");
                    args.Append(config.pass);
                }

                ProcessStartInfo psi = new ProcessStartInfo(config.processPath);
                psi.Arguments = args.ToString();

                //Inicia o programa com UserName e Password
                if (config.processUser != null && config.processUser != String.Empty && config.processUser.Length > 0)
                {
                    // Running as another account requires UseShellExecute false, otherwise
                    // Process.Start throws.
                    psi.Domain = config.processDomain;
                    psi.UserName = config.processUser;
                    psi.Password = convertToSecureString(config.processPass);
                    psi.UseShellExecute = false;
                }

                // If Start returns null, proc stays null and the next tick tries again.
                config.proc = Process.Start(psi);

            }
            catch (Exception ex)
            {
                // Failures are only logged; proc is unchanged, so the next tick retries.
                saveLog(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - Falha ao iniciar processo: " + ex.Message);
                return false;
            }
            return true;

        }

        private SecureString convertToSecureString(string strPassword)
        {
            var secureStr = new SecureString();
            // An empty password yields an empty SecureString.
            if (strPassword.Length > 0)
            {
                foreach (var c in strPassword.ToCharArray()) secureStr.AppendChar(c);
            }
            return secureStr;
        }

        private string GetAppKey(string key)
        {
           // Returns null when the key is absent from appSettings.
           return ConfigurationSettings.AppSettings[key];
        }

        private void saveLog(string message)
        {
            // Opens in append mode, creating the file if needed, and is called from both threads.
            System.IO.StreamWriter w = new StreamWriter(logFile, true);
            w.WriteLine(message);
            w.Flush();
            w.Close();
        }

        private void SetUpTrayIcon()
        {
            //Criar as propriedades do icone do traybar
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            this.notifyIcon.Text = "PBCall";

            //Load our icon from an external file
            notifyIcon.Icon = new System.Drawing.Icon("alnora.ico");

            //Register an event handler
            notifyIcon.MouseUp += new MouseEventHandler(this.onIconClick);

            // The form is borderless, minimized and hidden from the taskbar, so this icon is the
            // only way to reach the menu.
            notifyIcon.Visible = true;

        }

        private void onIconClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            //If clicked by right mouse button, show menu for Exit
            if (e.Button == MouseButtons.Right)
                contextMenu.Show(Control.MousePosition);
        }

        private void sairToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The timer stops first so CheckProcess cannot relaunch programs while they are being
            // killed.
            checkProcessTimer.Stop();

            foreach (ProcessConfig config in _lstProc)
            {
                if (config.proc != null && !config.proc.HasExited)
                    config.proc.Kill();
            }

            // Disposing removes the icon from the tray at once.
            notifyIcon.Dispose();
            Application.Exit();
        }
    }
    
}
