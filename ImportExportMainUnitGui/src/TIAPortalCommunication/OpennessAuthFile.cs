/*
 * Reports whether TIA Openness can be used by checking three things: an Openness folder obtained
 * from the SubUnitController at construction, an enabler file inside that folder, and a customer
 * ID file beside the executable. The two Setup methods copy user-supplied files into those fixed
 * locations, overwriting existing copies. OpennessReady is true only when all three checks pass.
 * The folder is read once, so a later change seen by the controller needs a new instance.
 */
using ImportExportMainUnitGui.SubUnitsCommunication;
using System;

namespace ImportExportMainUnitGui.TIAPortalCommunication
{
    public class OpennessAuthFile
    {
        private SubUnitController Controller;

        public bool OpennessSetup {
            get
            {
                // A null or empty folder from the controller counts as Openness not being set up.
                return !string.IsNullOrEmpty(this.OpennessFolder);
            }
        }

        public string OpennessFolder { get; private set; }

        public string EnablerFileLocation
        {
            get
            {
                // Without a folder, the location is null, so EnablerFileSetup is false.
                if (!this.OpennessSetup)
                {
                    return null;
                }
                return this.OpennessFolder + System.IO.Path.DirectorySeparatorChar + "SiemensTIAOpennessUsage.xml";
            }
        }

        public bool EnablerFileSetup
        {
            get
            {
                return this.EnablerFileLocation != null &&
                    System.IO.File.Exists(this.EnablerFileLocation);
            }
        }

        public string CustomerIDFileLocation
        {
            get
            {
                // BaseDirectory is joined with no separator, so the path relies on that directory
                // string ending with one.
                return System.AppDomain.CurrentDomain.BaseDirectory +
                    "SiemensTIAOpennessCustomerID.xml";
            }
        }

        public bool CustomerIDFileSetup
        {
            get
            {
                return System.IO.File.Exists(this.CustomerIDFileLocation);
            }
        }

        public bool OpennessReady
        {
            get
            {
                // The checks are re-evaluated on each read, so this turns true as soon as the
                // files are copied.
                return this.OpennessSetup && this.EnablerFileSetup && this.CustomerIDFileSetup;
            }
        }

        public OpennessAuthFile(SubUnitController c)
        {
            if(c == null)
            {
                throw new InvalidOperationException("Subunit controller reference cannot be null");
            }
            this.Controller = c;
            this.OpennessFolder = this.Controller.GetOpennessFolder();
        }

        // Try to copy the license agreement (openness enabler) file to the openness installation directory
        public bool SetupEnablerFile(string enablerFileLocation)
        {
            if (!this.OpennessSetup)
            {
                // A failed precondition throws, while a failed copy is printed and returned as
                // false, so callers need both a try block and a check of the result.
                throw new InvalidOperationException("Openness is not setup for thi version of TIA Portal");
            }
            if (string.IsNullOrEmpty(enablerFileLocation))
            {
                throw new InvalidOperationException("Parameter enablerFileLocation cannot be null or empty");
            }

            try
            {
                System.IO.File.Copy(enablerFileLocation, this.EnablerFileLocation, overwrite: true);
                return true;
            } catch(Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        // Try to copy the licence agreement (customer ID) file to the .exe dir folder
        public bool SetupCustomerIDFile(string customerIDFileLocation)
        {
            if (!this.OpennessSetup)
            {
                // The customer ID target does not use the Openness folder, yet this method still
                // requires that folder to be set.
                throw new InvalidOperationException("Openness is not setup for this version of TIA Portal");
            }

            if (string.IsNullOrEmpty(customerIDFileLocation))
            {
                throw new InvalidOperationException("Parameter customerIDFileLocation cannot be null or empty");
            }

            try
            {
                System.IO.File.Copy(customerIDFileLocation, this.CustomerIDFileLocation, overwrite: true);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
    }
}
