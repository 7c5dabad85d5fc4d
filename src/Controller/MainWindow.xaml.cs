/*
 * Connects to a server as a named group and starts a configured program whenever the server tells
 * it to, then stops it on command. LoadConfiguration reads and checks the settings before anything
 * else runs, because Routine uses GroupName, IP, Port and the launch settings. Routine starts from
 * the Loaded event and drives the whole TCP exchange, reconnecting after any failure, until the
 * window closes. Its progress shows through ConnexionStatus, IsPlaying and the Messages log, which
 * the window's bindings reach through DataContext. A button also lets the user start the program
 * by hand through TestForm.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using QUAVINIA.Protocols;

namespace Controller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged
    {

        #region Paramètres
        /// <summary>
        /// Sent to the server as the group's name; kept to 1 to 255 characters because its length
        /// travels in a single byte of the registration message.
        /// </summary>
        public string GroupName { get; private set; }
        /// <summary>
        /// Server address, also passed to the launched program as its second-to-last argument.
        /// </summary>
        public IPAddress IP { get; private set; }
        public int Port { get; private set; }
        /// <summary>
        /// Program to run, and the extra arguments placed before the IP and port on its command
        /// line.
        /// </summary>
        string _executable;
        string _parameters;
        #endregion

        #region Propriétés INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private string _status;
        /// <summary>
        /// Setters raise PropertyChanged so bindings refresh; Routine replaces this text at each
        /// step rather than appending to it.
        /// </summary>
        public string ConnexionStatus
        {
            get { return _status; }
            set { _status = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ConnexionStatus")); }
        }

        private bool _playing;
        /// <summary>
        /// True from a launch that survived its first 2 seconds until the server's STOP arrives.
        /// </summary>
        public bool IsPlaying
        {
            get { return _playing; }
            set { _playing = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsPlaying")); }
        }

        /// <summary>
        /// Log shown in the window, newest entry first (see DisplayMessage).
        /// </summary>
        public ObservableCollection<string> Messages { get; private set; }
        #endregion

        public MainWindow()
        {
            InitializeComponent();

            // Settings must be loaded before Loaded fires Routine, which reads them.
            try
            {
                LoadConfiguration();
            }
            catch
            {
                MessageBox.Show("Erreur au chargement des paramètes!");
            }

            Messages = new ObservableCollection<string>();
            DataContext = this;
            IsPlaying = false;
            this.Closed += MainWindow_Closed;
            // Routine starts only once the window is loaded; closing the window clears _goeson so
            // its loops end at their next check.
            Loaded += MainWindow_Loaded;
        }   

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Routine();
        }

        /// <summary>
        /// Loop flag for Routine; it is read only at the top of each loop, so an await already in
        /// progress is not interrupted.
        /// </summary>
        bool _goeson = true;
        void MainWindow_Closed(object sender, EventArgs e)
        {
            _goeson = false;
        }

        void LoadConfiguration()
        {
            try
            {
                // Each required setting is checked, and any failure shows its message and ends the
                // process with code -1, so the window never runs with partial settings.
                GroupName = ConfigurationManager.AppSettings["GroupName"];
                if (string.IsNullOrWhiteSpace(GroupName) || GroupName.Length > 255)
                    throw new Exception("Erreur de lecture du paramètre 'GroupName'");
                var iptoparse = ConfigurationManager.AppSettings["IP"];
                if (string.IsNullOrWhiteSpace(iptoparse))
                    throw new Exception("Erreur de lecture du paramètre 'IP'");
                IPAddress ip;
                if (!IPAddress.TryParse(iptoparse, out ip))
                    throw new Exception("Erreur de lecture du paramètre 'IP'");
                IP = ip;
                int port;
                // A missing Port setting also fails TryParse.
                if (!int.TryParse(ConfigurationManager.AppSettings["Port"], out port))
                    throw new Exception("Erreur de lecture du paramètre 'Port'");
                Port = port;
                _executable = ConfigurationManager.AppSettings["Executable"];
                if (string.IsNullOrWhiteSpace(_executable))
                    throw new Exception("Erreur de lecture du paramètre 'Executable'");
                // Optional: a missing value becomes empty, which leaves a leading space on the
                // command line.
                _parameters = ConfigurationManager.AppSettings["YourParameters"];
                if (_parameters == null)
                    _parameters = string.Empty;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Connect, send the group name, expect OK, then repeat GO, port, launch, OK or ERR, STOP
        /// for as long as the connection holds. Any read or write failure closes the client and
        /// goes back to the outer loop to reconnect; an unexpected reply does the same with the
        /// status "Protocole bizarre".
        /// </summary>
        async void Routine()
        {
            while (_goeson)
            {
                // A fresh client for each attempt; a failed connect retries at once, with no
                // delay.
                var client = new TcpClient();
                try
                {
                    await client.ConnectAsync(IP, Port);
                }
                catch
                {
                    ConnexionStatus = "Echec à la connexion";
                    continue;
                }
                ConnexionStatus = "Connexion OK";
                var stream = client.GetStream();
                // Registration message: three command bytes from NME_COMMAND, one length byte,
                // then the ASCII name. For GroupName "Team" the buffer is 8 bytes: 0-2 the
                // command, b[3] = 4, 4-7 the name. The same buffer is reused for every reply,
                // which is at most 4 bytes and so always fits.
                var b = new byte[GroupName.Length + 3 + 1];
                Array.Copy(ControlProtocol.NME_COMMAND, b, 3);
                b[3] = (byte)GroupName.Length;
                Array.Copy(Encoding.ASCII.GetBytes(GroupName), 0, b, 4, GroupName.Length);
                int nbread = 0;
                int total = 0;
                try
                {
                    stream.Write(b, 0, b.Length);
                    // ReadAsync may return fewer bytes than asked, so the loop accumulates until 3
                    // are in; 0 means the server closed, turned into an IOException so the catch
                    // treats it like any other failure.
                    while (total < 3)
                    {
                        nbread = await stream.ReadAsync(b, total, 3 - total);
                        if (nbread == 0)
                            throw new System.IO.IOException();
                        total += nbread;
                        System.Threading.Thread.Sleep(10);
                    }
                }
                catch
                {
                    client.Close();
                    ConnexionStatus = "Non connecté";
                    continue;
                }
                // The server must answer OK before any launch command is handled.
                if (Encoding.ASCII.GetString(b, 0, 3) != ControlProtocol.OK_COMMAND)
                {
                    ConnexionStatus = "Protocole bizarre";
                    client.Close();
                    continue;
                }
                // Session loop: each pass handles one launch request.
                while (_goeson)
                {
                    total = 0;
                    try
                    {
                        while (total < 3)
                        {
                            nbread = await stream.ReadAsync(b, total, 3 - total);
                            if (nbread == 0)
                                throw new System.IO.IOException();
                            total += nbread;
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                    catch
                    {
                        client.Close();
                        ConnexionStatus = "Non connecté";
                        break;
                    }
                    // Anything other than GO ends the session and forces a reconnect.
                    if (Encoding.ASCII.GetString(b, 0, 3) != ControlProtocol.GO_COMMAND)
                    {
                        ConnexionStatus = "Protocole bizarre";
                        client.Close();
                        break;
                    }
                    total = 0;
                    try
                    {
                        // Game port: 4 bytes decoded by BitConverter in the machine's byte order;
                        // on a little-endian machine 39 30 00 00 gives 12345.
                        while (total < 4)
                        {
                            nbread = await stream.ReadAsync(b, total, 4 - total);
                            if (nbread == 0)
                                throw new System.IO.IOException();
                            total += nbread;
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                    catch
                    {
                        client.Close();
                        ConnexionStatus = "Non connecté";
                        break;
                    }
                    int port = BitConverter.ToInt32(b, 0);
                    DisplayMessage("Démarrage de la partie sur le port " + port);
                    Process process;
                    try
                    {
                        process = Process.Start(new ProcessStartInfo(_executable, String.Format("{0} {1} {2}", _parameters, IP, port)));
                        process.StartInfo.ErrorDialog = true;
                    }
                    catch (Exception ex)
                    {
                        DisplayMessage(ex.Message);
                        try
                        {
                            stream.Write(Encoding.ASCII.GetBytes(ControlProtocol.ERR_COMMAND), 0, ControlProtocol.ERR_COMMAND.Length);
                        }
                        catch
                        {
                            client.Close();
                            ConnexionStatus = "Non connecté";
                            break;
                        }
                        continue;
                    }

                    DisplayMessage(String.Format("Ligne de commande {0} {1} {2} {3}", _executable, _parameters, IP, port));
                    IsPlaying = true;
                    // A program that exits within 2000 ms counts as a crash: WaitForExit returns
                    // true only when the process ended in time.
                    var waittask = WaitForProcessAsync(process, 2000);
                    if (await waittask)
                    {
                        DisplayMessage("Crash de votre application");
                        try
                        {
                            stream.Write(Encoding.ASCII.GetBytes(ControlProtocol.ERR_COMMAND), 0, ControlProtocol.ERR_COMMAND.Length);
                        }
                        catch
                        {
                            client.Close();
                            ConnexionStatus = "Non connecté";
                            break;
                        }
                        continue;
                    }
                    else
                    {
                        // Still running after 2 seconds: confirm OK, then wait until the server
                        // sends STOP.
                        DisplayMessage("Exécution en cours");
                        total = 0;
                        try
                        {
                            stream.Write(Encoding.ASCII.GetBytes(ControlProtocol.OK_COMMAND), 0, ControlProtocol.OK_COMMAND.Length);
                            while (total < 3)
                            {
                                nbread = await stream.ReadAsync(b, total, 3 - total);
                                if (nbread == 0)
                                    throw new System.IO.IOException();
                                total += nbread;
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                        catch
                        {
                            client.Close();
                            ConnexionStatus = "Non connecté";
                            break;
                        }
                        if (Encoding.ASCII.GetString(b, 0, 3) != ControlProtocol.STOP_COMMAND)
                        {
                            ConnexionStatus = "Protocole bizarre";
                            client.Close();
                            break;
                        }
                        IsPlaying = false;
                        // On STOP a program that is still running is killed, so each launch ends
                        // before the next GO is read.
                        if (!process.HasExited)
                        {
                            DisplayMessage("Votre programme ne s'est pas arrêté: je le tue!");
                            process.Kill();
                        }
                        else
                            DisplayMessage("Votre programme s'est arrêté");
                    }
                }
            }
        }

        /// <summary>
        /// Inserts at index 0 so the newest message is on top, prefixed with the time of day.
        /// </summary>
        void DisplayMessage(string message)
        {
            Messages.Insert(0, string.Format("{0} : {1}", DateTime.Now.TimeOfDay, message));
        }

        /// <summary>
        /// Runs the blocking WaitForExit on a task so the caller can await it; the result is true
        /// if the process exited within ms.
        /// </summary>
        private Task<bool> WaitForProcessAsync(Process process, int ms)
        {
            return Task.Factory.StartNew(() => process.WaitForExit(ms));
        }

        /// <summary>
        /// Manual test launch outside the protocol: TestForm is prefilled from the settings with
        /// port 5555. Only the port typed in the form is used; the executable, parameters and IP
        /// still come from the settings. No server is contacted, and the program is not stopped
        /// afterwards.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var form = new TestForm()
            {
                IP = IP.ToString(),
                Executable = _executable,
                UserParameters = _parameters,
                Port = "5555"
            };
            var dialog = form.ShowDialog();
            // ShowDialog returns true only through TestForm's button, which sets DialogResult.
            if (dialog.HasValue && dialog.Value)
            {
                int port;
                if (!int.TryParse(form.Port, out port))
                {
                    MessageBox.Show("Port incorrect");
                    return;
                }
                Process process;
                try
                {
                    process = Process.Start(new ProcessStartInfo(_executable, String.Format("{0} {1} {2}", _parameters, IP, port)));
                }
                catch (Exception ex)
                {
                    DisplayMessage(ex.Message);
                    return;
                }
                process.StartInfo.ErrorDialog = true;
                DisplayMessage(String.Format("Ligne de commande {0} {1} {2} {3}", _executable, _parameters, IP, port));

                var waittask = WaitForProcessAsync(process, 2000);
                // Same 2000 ms check as in Routine, reported only as a message.
                if (await waittask)
                {
                    DisplayMessage("L'application a tourné moins de 2 secondes");
                }
                else
                {
                    DisplayMessage("Exécution en cours");
                }
            }
        }
    }
}
