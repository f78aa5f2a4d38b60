// Stand-in for a workbench V15 exporter sub-unit: hands its exporter to the generic entry point.
namespace V15Exporter
{
    class Program
    {
        static void Main(string[] args)
        {
            GenericUnits.CodeExporters.DefaultEntryPoint.Main(args, new XmlProjectExporter());
        }
    }
}
