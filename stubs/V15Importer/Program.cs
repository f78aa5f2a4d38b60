// Stand-in for a workbench V15 importer sub-unit: hands its importer and resolver to the generic
// entry point.
namespace V15Importer
{
    class Program
    {
        static void Main(string[] args)
        {
            GenericUnits.CodeImporters.DefaultEntryPoint.Main(args, new XmlProjectImporter(), new XmlProjectResolver());
        }
    }
}
