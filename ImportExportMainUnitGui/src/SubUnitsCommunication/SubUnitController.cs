using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PrineVio;

namespace ImportExportMainUnitGui.SubUnitsCommunication
{
    /// <summary>
    /// Runs one sub-unit job and speaks its protocol: each line of the sub-unit's output goes to the
    /// message handler, and its choices are asked of the user handler, whose answers are written
    /// back to the sub-unit's input. Handlers are called through the invoker when one is given.
    /// </summary>
    public class SubUnitController : IDisposable
    {
        private const string GENERIC_CHOICE_PREFIX = "Generic_Choice_Required:title:";
        private const string DESCRIPTION_MARK = ":description:";

        private string SubUnitPath;
        private string Arguments;
        private GenericSubUnitMessageHandler MessageHandler;
        private GenericUserInterractionHandler UserHandler;
        private ISynchronizeInvoke Invoker;
        private EventHandler RunEnded;

        private Process SubUnit;
        private ThreadSafeBoolean Stopped;
        private ManualResetEvent Ended;

        /// <summary>
        /// The invoker and the runEnded handler may be null.
        /// </summary>
        public SubUnitController(string subUnitPath, string args, GenericSubUnitMessageHandler messageHandler, GenericUserInterractionHandler userHandler, ISynchronizeInvoke invoker, EventHandler runEnded)
        {
            if (!File.Exists(subUnitPath))
            {
                throw new InvalidOperationException("The sub-unit " + subUnitPath + " does not exist");
            }
            this.SubUnitPath = subUnitPath;
            this.Arguments = args;
            this.MessageHandler = messageHandler;
            this.UserHandler = userHandler;
            this.Invoker = invoker;
            this.RunEnded = runEnded;
            this.Stopped = new ThreadSafeBoolean(false);
            this.Ended = new ManualResetEvent(false);
        }

        /// <summary>
        /// Starts the sub-unit and reads its output on a background thread.
        /// </summary>
        public void Run()
        {
            this.SubUnit = ProcessStarting.Start(this.SubUnitPath, this.Arguments, true);
            this.SubUnit.StandardInput.AutoFlush = true;
            this.SubUnit.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data != null && !this.Stopped.Val)
                {
                    this.Call(() => this.MessageHandler.InformationnalMessageReceived(e.Data));
                }
            };
            this.SubUnit.BeginErrorReadLine();
            new Thread(this.ReadOutput) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Blocks until the run has ended.
        /// </summary>
        public void Join()
        {
            this.Ended.WaitOne();
        }

        /// <summary>
        /// Ends the run; nothing is written to the sub-unit afterwards.
        /// </summary>
        public void Stop()
        {
            this.Stopped.True();
            if (this.SubUnit == null)
            {
                this.EndRun();
            }
            else
            {
                // The reader thread then sees the end of the output and ends the run.
                EndProcess(this.SubUnit);
            }
        }

        public void Dispose()
        {
            this.Stop();
        }

        /// <summary>
        /// Runs the sub-unit with "opennessdir" apart from any job. Returns its Openness folder, or
        /// null when it reports none.
        /// </summary>
        public string GetOpennessFolder()
        {
            Process unit = ProcessStarting.Start(this.SubUnitPath, "opennessdir", true);
            string folder = unit.StandardOutput.ReadLine();
            EndProcess(unit);
            return string.IsNullOrEmpty(folder) || folder == "Not_Setup" ? null : folder;
        }

        private void ReadOutput()
        {
            bool locationNext = false;
            bool devicesFinding = false;
            string choiceStep = null;
            List<string> array = null;
            string line;
            while (!this.Stopped.Val && (line = this.SubUnit.StandardOutput.ReadLine()) != null)
            {
                if (array != null)
                {
                    if (line == "]")
                    {
                        this.AnswerChoice(choiceStep, array.ToArray());
                        array = null;
                    }
                    else
                    {
                        array.Add(line);
                    }
                }
                else if (line == "SA:[")
                {
                    array = new List<string>();
                }
                else if (line.StartsWith("PI:"))
                {
                    string body = line.Substring(3);
                    int last = body.LastIndexOf(':');
                    byte percent;
                    if (last < 0 || !byte.TryParse(body.Substring(last + 1), out percent))
                    {
                        percent = 255;
                    }
                    string message = last < 0 ? body : body.Substring(0, last);
                    this.Call(() => this.MessageHandler.NewProcessProgressionIndication(message, percent));
                }
                else if (line.StartsWith("FE:"))
                {
                    this.Call(() => this.MessageHandler.MainProcessfailed(line.Substring(3)));
                    // Before the devices are looked for, a fatal error leaves the sub-unit only
                    // waiting for an abort.
                    if (!devicesFinding)
                    {
                        break;
                    }
                }
                else if (line.StartsWith("I:"))
                {
                    string message = line.Substring(2);
                    if (locationNext)
                    {
                        this.Call(() => this.MessageHandler.ProjectAvailable(message));
                    }
                    else
                    {
                        this.Call(() => this.MessageHandler.InformationnalMessageReceived(message));
                    }
                    locationNext = false;
                }
                else if (line.StartsWith("ST:"))
                {
                    string step = line.Substring(3);
                    this.Call(() => this.MessageHandler.NewSubUnitInternalState(step));
                    locationNext = step == "Export_Location" || step == "Import_Location";
                    devicesFinding |= step == "Devices_Finding";
                    choiceStep = step == "Project_Choice_Required" || step.StartsWith(GENERIC_CHOICE_PREFIX) ? step : null;
                    if (step == "Job_Done")
                    {
                        this.Call(() => this.MessageHandler.SubUnitJobDone());
                        break;
                    }
                }
                else
                {
                    this.Call(() => this.MessageHandler.InformationnalMessageReceived(line));
                }
            }
            this.EndRun();
        }

        /// <summary>
        /// Asks the user handler for the choice that the last step required, and writes the answer
        /// to the sub-unit unless the run was stopped meanwhile.
        /// </summary>
        private void AnswerChoice(string choiceStep, string[] items)
        {
            string answer;
            if (choiceStep == "Project_Choice_Required")
            {
                answer = this.Call(() => this.UserHandler.DeviceSelectionRequired(items)).ToString();
            }
            else if (choiceStep != null)
            {
                int mark = choiceStep.IndexOf(DESCRIPTION_MARK);
                string title = choiceStep.Substring(GENERIC_CHOICE_PREFIX.Length, mark - GENERIC_CHOICE_PREFIX.Length);
                string description = choiceStep.Substring(mark + DESCRIPTION_MARK.Length);
                bool forceOther = items.Length > 0 && items[items.Length - 1] == "Other";
                answer = this.Call(() => this.UserHandler.GenericSelectionRequired(items, description, title, forceOther, this.SubUnit.StandardInput));
            }
            else
            {
                this.Call(() => this.MessageHandler.InformationnalMessageReceived(string.Join(Environment.NewLine, items)));
                return;
            }
            if (!this.Stopped.Val)
            {
                this.SubUnit.StandardInput.WriteLine(answer);
            }
        }

        private void EndRun()
        {
            this.Stopped.True();
            if (this.SubUnit != null)
            {
                EndProcess(this.SubUnit);
            }
            if (this.RunEnded != null)
            {
                this.Call(() => this.RunEnded(this, EventArgs.Empty));
            }
            this.Ended.Set();
        }

        /// <summary>
        /// A sub-unit never exits by itself after its work.
        /// </summary>
        private static void EndProcess(Process unit)
        {
            try
            {
                if (!unit.HasExited)
                {
                    unit.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // It has exited meanwhile.
            }
        }

        private T Call<T>(Func<T> handler)
        {
            if (this.Invoker != null && this.Invoker.InvokeRequired)
            {
                return (T)this.Invoker.Invoke(handler, null);
            }
            return handler();
        }

        private void Call(Action handler)
        {
            this.Call<object>(() => { handler(); return null; });
        }
    }
}
