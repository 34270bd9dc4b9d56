using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace OPlanner
{
    /// <summary>
    /// Interaction logic for PrintPreview.xaml
    /// </summary>
    public partial class PrintPreview : Window
    {
        private PrintDialog printDialog;
        private FixedDocument fixedDoc;
        private string printName;

        public PrintPreview()
        {
            InitializeComponent();
            // An empty job name is used until SetPrintName is called.
            printName = "";
        }

        // The print dialog of the export window, with the printer and the page chosen there
        public void SetPrintDialog(PrintDialog newDialog)
        {
            printDialog = newDialog;
        }

        public void SetFixedDoc(FixedDocument newDoc)
        {
            fixedDoc = newDoc;
            documentViewer.Document = fixedDoc;
        }

        // The name of the job in the print queue
        public void SetPrintName(string newName)
        {
            printName = newName;
        }

        // The print button of the viewer prints through the given print dialog instead of its own
        private void documentViewer_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Every other command is left to the viewer.
            if (e.Command != ApplicationCommands.Print)
                return;

            // The command is handled even when there is no dialog or document, so the viewer's own
            // print never runs.
            e.Handled = true;
            if (printDialog != null && fixedDoc != null)
                printDialog.PrintDocument(fixedDoc.DocumentPaginator, printName);
        }
    }
}
