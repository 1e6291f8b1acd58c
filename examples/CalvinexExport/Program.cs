// The host's part for the CALVINEX exporter: sets up logging, loads the options, opens the model file in the
// SolidWorks stand-in and exports it to glTF (.glb when OUT ends in .glb); --edit shows the options for editing.
using System;
using System.IO;
using CALVINEX.Export.Lib;
using log4net;
using log4net.Config;
using SolidWorks.Interop.sldworks;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        BasicConfigurator.Configure(LogManager.CreateRepository(Const.Log4NetRepositoryName));
        if (args.Length == 2 && args[0] == "--edit")
        {
            var edited = Options.GetOptions(args[1]);
            using (var form = new ObjectEditorForm(edited) { Text = Const.ApplicationName })
                form.ShowDialog();
            edited.Save(args[1]);
            return 0;
        }

        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: CalvinexExport.exe MODEL.json OUT.gltf|OUT.glb [OPTIONS.json]\n       CalvinexExport.exe --edit OPTIONS.json");
            return 2;
        }

        var options = args.Length > 2 ? Options.GetOptions(args[2], true) : new Options();
        options.CreateBinaryFile = string.Equals(Path.GetExtension(args[1]), ".glb", StringComparison.OrdinalIgnoreCase);
        var swApp = new SldWorks();
        var export = new ExportToGltf(swApp, swApp.OpenDoc(args[0]), args[1], Path.GetDirectoryName(Path.GetFullPath(args[0])));
        export.ProcessComponent2 += (sender, e) => Console.WriteLine("Component " + ((IComponent2)e.ComponentObject)?.Name2 + " (" + Path.GetFileName(e.FilePath) + ", " + e.ConfigurationName + ")");
        if (!export.Export(options))
        {
            Console.Error.WriteLine("The export failed.");
            return 1;
        }

        Console.WriteLine("Written: " + Path.GetFullPath(args[1]));
        return 0;
    }
}
