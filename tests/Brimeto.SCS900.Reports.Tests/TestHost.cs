using System;
using System.IO;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimeto.SCS900.Reports.Tests
{
    /// <summary>Runs a workflow as the start does, on a fresh copy of the test job, with the screen's input scripted.</summary>
    internal class TestHost
    {
        public string Folder;
        public string Screen;
        public IWorkflow Workflow;
        public WorkflowArgs Args => (WorkflowArgs)Workflow.Args;

        /// <summary>A copy of tests' job folder; extra "key = value" lines override its settings.</summary>
        public TestHost(string workflow, params string[] settings)
        {
            Folder = Path.Combine(Path.GetTempPath(), "scs900-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string job = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "job");
            File.Copy(Path.Combine(job, "points.csv"), Path.Combine(Folder, "points.csv"));
            File.WriteAllText(Path.Combine(Folder, "settings.txt"), File.ReadAllText(Path.Combine(job, "settings.txt")) + string.Join("\n", settings) + "\n");
            Workflow = Program.Create(workflow, Program.Load(Folder));
        }

        /// <summary>Runs the workflow on the screen; each line is what the user types.</summary>
        public bool Run(params string[] input) => Run(new StringReader(string.Join("\n", input) + "\n"));

        /// <summary>Runs the workflow on the screen, reading what the user types from the reader.</summary>
        public bool Run(TextReader input)
        {
            HostScreen.In = input;
            var screen = new StringWriter();
            HostScreen.Out = screen;
            bool accepted = Workflow.Run();
            Screen = screen.ToString();
            return accepted;
        }

        public object Data(string key) => Workflow.Args.GetData(key);
    }
}
