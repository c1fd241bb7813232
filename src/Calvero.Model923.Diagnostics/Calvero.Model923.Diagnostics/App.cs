using System;
using System.Windows;

namespace Calvero.Model923.Diagnostics
{
    /// <summary>
    /// The program's start: it connects to the card and shows the main window bound to it.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Starts the program. Arguments: port name, Modbus node, refresh interval (ms), baud;
        /// Model923Card's defaults (COM1, 1, 1000, 115200) stand for those left out.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            App app = new App();
            string portName = args.Length > 0 ? args[0] : "COM1";
            int node = args.Length > 1 ? int.Parse(args[1]) : 1;
            int refreshInterval = args.Length > 2 ? int.Parse(args[2]) : 1000;
            int baud = args.Length > 3 ? int.Parse(args[3]) : 115200;

            Model923Card card = new Model923Card(portName, node, refreshInterval, baud);
            card.DRController.StartDataRefresh();

            MainWindow window = new MainWindow(card);
            window.Closed += (o, e) =>
            {
                card.DRController.StopDataRefresh();
                card.DRController.SerialPort.Close();
            };

            app.Run(window);
        }
    }
}
