using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PythonRunner : MonoBehaviour
{
    public string pythonExecutable = "python3";

    /// <summary>
    /// Runs the script in its own folder and waits for it to end, so that a read which follows
    /// sees what it wrote. Failures are logged, never thrown.
    /// </summary>
    public void RunPythonScript(string scriptPath)
    {
        if (!File.Exists(scriptPath))
        {
            Debug.LogError("Python script not found: " + scriptPath);
            return;
        }

        ProcessStartInfo startInfo = new ProcessStartInfo(pythonExecutable)
        {
            WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(scriptPath)),
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        startInfo.ArgumentList.Add(Path.GetFullPath(scriptPath));

        try
        {
            using (Process process = Process.Start(startInfo))
            {
                Task<string> errors = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                if (output.Length > 0)
                {
                    Debug.Log(output.TrimEnd());
                }
                if (errors.Result.Length > 0)
                {
                    Debug.LogError(errors.Result.TrimEnd());
                }
                if (process.ExitCode != 0)
                {
                    Debug.LogError(Path.GetFileName(scriptPath) + " exited with code " + process.ExitCode);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Could not run " + pythonExecutable + ": " + e.Message);
        }
    }
}
