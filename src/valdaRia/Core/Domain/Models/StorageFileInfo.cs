namespace valdaRia.Core.Domain.Models;

/// <summary>
/// A stored file to read: the path is given, the storage fills Content.
/// </summary>
public class StorageFileInfo
{
    public StorageFileInfo(string path)
    {
        Path = path;
        Name = System.IO.Path.GetFileName(path);
        Content = new MemoryStream();
    }

    public string Path { get; set; }
    public string Name { get; set; }
    public MemoryStream Content { get; set; }
}
