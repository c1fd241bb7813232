/*
 * Shows a Model923Card. The card becomes the window's DataContext, each history list is fed
 * straight from one of the card's SensorData collections, and each ADC equation editor gets its
 * own EquationBuilder. The click handlers turn input boxes into arguments and pass them to the
 * card. Entries that fail to parse or are out of range are dropped without a message. Internal log
 * reads and local logging run on a thread-pool task, while every other card call runs on the UI
 * thread, so the window waits until it returns.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Calvero.Model923.Diagnostics.Utilities;

namespace Calvero.Model923.Diagnostics
{
    /// <summary>
    /// The main window: a plain view of the card, one tab per area.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly Model923Card _card;

        public MainWindow(Model923Card card)
        {
            // Must run first: it creates the named elements that the lines below assign to.
            InitializeComponent();

            this._card = card;
            this.DataContext = card;

            // the history is held in fields, which a binding cannot reach
            this.TemperatureHistory.ItemsSource = card.SensorData.TemperaturePointCollection;
            this.HumidityHistory.ItemsSource = card.SensorData.HumidityPointCollection;
            this.LightHistory.ItemsSource = card.SensorData.LightPointCollection;
            this.Volt33History.ItemsSource = card.SensorData.VoltagePoint33Collection;
            this.Volt5History.ItemsSource = card.SensorData.VoltagePoint5Collection;
            this.Volt12History.ItemsSource = card.SensorData.VoltagePoint12Collection;
            this.SpeedHistory.ItemsSource = card.SensorData.SpeedPointCollection;
            this.AccelXHistory.ItemsSource = card.SensorData.AccelerationPointCollectionX;
            this.AccelYHistory.ItemsSource = card.SensorData.AccelerationPointCollectionY;
            this.AccelZHistory.ItemsSource = card.SensorData.AccelerationPointCollectionZ;
            this.TC1History.ItemsSource = card.SensorData.TC1PointCollection;
            this.TC2History.ItemsSource = card.SensorData.TC2PointCollection;

            // Each builder starts from the card's current equation, and an edit reaches the card
            // only when SaveEquation_Click copies MyExpression back.
            this.Adc1Builder.DataContext = new EquationBuilder(card.SensorData.ADC1Equation);
            this.Adc2Builder.DataContext = new EquationBuilder(card.SensorData.ADC2Equation);
            this.Adc3Builder.DataContext = new EquationBuilder(card.SensorData.ADC3Equation);
            this.Adc4Builder.DataContext = new EquationBuilder(card.SensorData.ADC4Equation);
        }

        #region Logs

        private void SelectLogFile_Click(object sender, RoutedEventArgs e)
        {
            this._card.SelectLogFile();
        }

        private void ReadInternalLog_Click(object sender, RoutedEventArgs e)
        {
            // Runs off the UI thread; nothing here awaits it or stops a second click from starting
            // another read.
            Task.Run(() => this._card.ReadInternalLog());
        }

        private void ReadFlashLog_Click(object sender, RoutedEventArgs e)
        {
            this._card.ReadFlashLog();
        }

        private void ReadFlashLogRTU_Click(object sender, RoutedEventArgs e)
        {
            this._card.ReadFlashLogRTU();
        }

        private void SelectLocalLogFile_Click(object sender, RoutedEventArgs e)
        {
            this._card.SelectLocalLogFile();
        }

        private void StartLocalLogging_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before the task starts, so a second click while logging runs does
            // not start another task.
            if (!this._card.IsLocalLogging)
            {
                this._card.IsLocalLogging = true;
                Task.Run(() => this._card.StartLocalDataLogging());
            }
        }

        private void StopLocalLogging_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the flag; the task started above is neither awaited nor cancelled here.
            this._card.IsLocalLogging = false;
        }

        private void SelectLoadableLogFile_Click(object sender, RoutedEventArgs e)
        {
            this._card.SelectLoadableLogFile();
        }

        private void LoadLogFile_Click(object sender, RoutedEventArgs e)
        {
            this._card.LoadLogFile();
        }

        #endregion

        #region Settings

        private void UpdateLogIntvl_Click(object sender, RoutedEventArgs e)
        {
            this._card.UpdateLogIntvl(this.LogIntervalBox.Text);
        }

        private void UpdateADCScalar_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no channel is chosen, and it is passed on as it is.
            this._card.UpdateADCScalar(this.ScalarBox.Text, this.ScalarChannelBox.SelectedIndex);
        }

        private void UpdateMDNode_Click(object sender, RoutedEventArgs e)
        {
            this._card.UpdateMDNode(this.NodeBox.Text);
        }

        private void UpdateBaud_Click(object sender, RoutedEventArgs e)
        {
            int baud;
            // Text that is not a whole number leaves the baud as it was; zero or negative numbers
            // still pass.
            if (int.TryParse(this.BaudBox.Text, out baud))
            {
                this._card.UpdateBaud(baud);
            }
        }

        private void SyncClocks_Click(object sender, RoutedEventArgs e)
        {
            this._card.SyncClocks();
        }

        private void ClearFlash_Click(object sender, RoutedEventArgs e)
        {
            this._card.ClearFlash();
        }

        private void UpdateDRController_Click(object sender, RoutedEventArgs e)
        {
            int node, refresh, baud;
            // All three numbers must parse, the port must be named, and refresh and baud must be
            // positive; the node may be any integer. For example COM3, 500, 2 and 9600 become
            // UpdateDRController("COM3", 500, 2, 9600), with refresh before node.
            if (int.TryParse(this.ReconnectNodeBox.Text, out node) && int.TryParse(this.RefreshBox.Text, out refresh) &&
                int.TryParse(this.ReconnectBaudBox.Text, out baud) && this.PortBox.Text != "" && refresh > 0 && baud > 0)
            {
                this._card.UpdateDRController(this.PortBox.Text, refresh, node, baud);
            }
        }

        #endregion

        #region ADC equations

        /// <summary>
        /// Saves the equation of the ADC the button names; a valid one is put in use.
        /// </summary>
        private void SaveEquation_Click(object sender, RoutedEventArgs e)
        {
            // The cast needs the button's DataContext to be an EquationBuilder, as it is when
            // inherited from one of the Adc builder elements.
            Button button = (Button)sender;
            EquationBuilder builder = (EquationBuilder)button.DataContext;

            // IsExpressionOk is read after the save command runs, and a false value leaves the
            // card's equations untouched.
            builder.SaveExpressionCommand.Execute(null);
            if (!builder.IsExpressionOk)
            {
                return;
            }

            // Tag picks the channel; a Tag other than "1" to "4" stores nothing.
            switch ((string)button.Tag)
            {
                case "1": this._card.SensorData.ADC1Equation = builder.MyExpression; break;
                case "2": this._card.SensorData.ADC2Equation = builder.MyExpression; break;
                case "3": this._card.SensorData.ADC3Equation = builder.MyExpression; break;
                case "4": this._card.SensorData.ADC4Equation = builder.MyExpression; break;
            }
        }

        #endregion
    }
}
