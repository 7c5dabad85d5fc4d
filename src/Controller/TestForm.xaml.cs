/*
 * Dialog that shows and edits the launch parameters for a test run and previews the full command
 * line they make. Each of the four editable properties raises PropertyChanged through
 * OnPropertyChanged, and the window listens to its own event to raise CommandLine as well, so the
 * preview refreshes whenever an input changes. The button confirms by setting DialogResult to
 * true, which closes the window and makes ShowDialog return true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace Controller
{
    /// <summary>
    /// Interaction logic for TestForm.xaml
    /// </summary>
    public partial class TestForm : System.Windows.Window, INotifyPropertyChanged
    {

        #region Propriétés INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private string _executable;
        public string Executable
        {
            get { return _executable; }
            set { _executable = value; OnPropertyChanged(); }
        }

        private string _userparameters;
        public string UserParameters
        {
            get { return _userparameters; }
            set { _userparameters = value; OnPropertyChanged(); }
        }

        private string _ip;
        public string IP
        {
            get { return _ip; }
            set { _ip = value; OnPropertyChanged(); }
        }

        private string _port;
        public string Port
        {
            get { return _port; }
            set { _port = value; OnPropertyChanged(); }
        }

        public string CommandLine
        {
            get
            {
                return string.Format("{0} {1} {2} {3}", _executable, _userparameters, _ip, _port);
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling setter, so setting Port raises "Port".
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyname = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
        #endregion

        public TestForm()
        {
            InitializeComponent();
            this.DataContext = this;

            // This self-subscription chains CommandLine's notification onto the four inputs.
            // Raising CommandLine matches no case in the handler, so it does not recurse.
            PropertyChanged += TestForm_PropertyChanged;
        }

        private void TestForm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Executable":
                case "UserParameters":
                case "IP":
                case "Port":
                    OnPropertyChanged("CommandLine");
                    break;
            }
        }

        /// <summary>
        /// Setting DialogResult also closes the window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
