using System;
using System.IO;

/// <summary>
/// Moves a detected file into a quarantine file, which records the original path.
/// </summary>
public class DoQuadrn
{
    private string quarantineFile;

    public DoQuadrn()
    {
    }

    public DoQuadrn(string quarantineFile)
    {
        this.quarantineFile = quarantineFile;
    }

    /// <summary>
    /// A new, unused name in folder for file; the folder is made when missing.
    /// </summary>
    public string CreateRandomFiles(string folder, string file)
    {
        Directory.CreateDirectory(folder);
        string name;
        do
        {
            name = Path.Combine(folder, Path.GetFileName(file) + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".quard");
        }
        while (File.Exists(name));
        return name;
    }

    /// <summary>
    /// Stores the file's path and bytes and removes the original; true only when the original is
    /// gone.
    /// </summary>
    public bool DoQuadrnFileCreate(string file, string key)
    {
        try
        {
            byte[] data = File.ReadAllBytes(file);
            using (BinaryWriter writer = new BinaryWriter(File.Create(quarantineFile)))
            {
                writer.Write(file);
                writer.Write(data.Length);
                writer.Write(data);
            }
            File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
        }
        catch
        {
        }
        return !File.Exists(file);
    }
}
