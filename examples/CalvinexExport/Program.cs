// The host's part for the CALVINEX exporter: sets up logging, loads the options, opens the model file in the
// SolidWorks stand-in and exports it to glTF (.glb when OUT ends in .glb).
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
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: CalvinexExport.exe MODEL.json OUT.gltf|OUT.glb [OPTIONS.json]");
            return 2;
        }

        var options = args.Length > 2 ? Options.GetOptions(args[2], true) : new Options();
        options.CreateBinaryFile = string.Equals(Path.GetExtension(args[1]), ".glb", StringComparison.OrdinalIgnoreCase);
        var swApp = new SldWorks();
        var export = new ExportToGltf(swApp, swApp.OpenDoc(args[0]), args[1], Path.GetDirectoryName(Path.GetFullPath(args[0])));
        if (!export.Export(options))
        {
            Console.Error.WriteLine("The export failed.");
            return 1;
        }

        Console.WriteLine("Written: " + Path.GetFullPath(args[1]));
        return 0;
    }
}
