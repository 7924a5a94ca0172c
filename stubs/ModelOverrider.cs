// Stand-in for the examples' ModelOverrider (Unity.MLAgentsExamples), written from CarAgent_01's
// calls: models given when the program started are used in place of the agent's own brains. The
// command line names a folder, `--model-overrides DIR`, with one file a behaviour, DIR/NAME.onnx.
using System;
using System.IO;
using Unity.Barracuda;
using UnityEngine;

namespace Unity.MLAgentsExamples
{
    public class ModelOverrider : MonoBehaviour
    {
        // The program's command line; a host that starts the program another way sets it.
        public static string[] CommandLineArgs = Environment.GetCommandLineArgs();

        static string OverrideDirectory
        {
            get
            {
                int i = Array.IndexOf(CommandLineArgs, "--model-overrides");
                return i >= 0 && i + 1 < CommandLineArgs.Length ? CommandLineArgs[i + 1] : null;
            }
        }

        public bool HasOverrides =>
            OverrideDirectory != null && Directory.Exists(OverrideDirectory) && Directory.GetFiles(OverrideDirectory, "*.onnx").Length > 0;

        public NNModel GetModelForBehaviorName(string behaviorName)
        {
            string path = OverrideDirectory == null ? null : Path.Combine(OverrideDirectory, behaviorName + ".onnx");
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            return new NNModel { name = behaviorName, modelData = File.ReadAllBytes(path) };
        }

        public static string GetOverrideBehaviorName(string behaviorName)
        {
            return "Override_" + behaviorName;
        }
    }
}
