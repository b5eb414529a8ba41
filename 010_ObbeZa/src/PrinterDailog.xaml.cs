namespace ObbeZa
{
    /// <summary>
    /// Where a document that the host prints goes: to a local printer (App.P2LP) or opened here
    /// (App.P2D). OK stores the choice for this host in RPCSettings.ini [RPCPrinter] and lets
    /// the print continue (App.bContinue).
    /// </summary>
    public partial class PrinterDailog : ViewerDialog
    {
        public PrinterDailog()
        {
            InitializeComponent();
            foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                printers.Items.Add(printer);
            printers.SelectedItem = new System.Drawing.Printing.PrinterSettings().PrinterName;
            App.bContinue = false;
        }

        protected override bool Accept()
        {
            var ini = new IniFile("RPCSettings.ini");
            App.SelectedPrinter = printers.SelectedItem as string ?? string.Empty;
            App.P2LP = toPrinter.IsChecked == true;
            App.P2D = !App.P2LP;
            ini.Write("DefaultPrinter", App.SelectedPrinter, "RPCPrinter");
            ini.Write("PrintDocument_" + App.hostMacID, App.P2LP ? "1" : "0", "RPCPrinter");
            ini.Write("OpenDocument_" + App.hostMacID, App.P2D ? "1" : "0", "RPCPrinter");
            ini.Write("DontShowPrintDailoge_" + App.hostMacID, dontShow.IsChecked == true ? "1" : "0", "RPCPrinter");
            App.bContinue = true;
            return true;
        }
    }
}
