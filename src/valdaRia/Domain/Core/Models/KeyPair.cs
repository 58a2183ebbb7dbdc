/*
 * Stored encryption key bytes with a file extension, an active flag and an Id key.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class KeyPair
{
    public int Id { get; set; }
    public string FileExtension { get; set; }
    public byte[] EncryptionKey { get; set; }
    public bool? IsActive { get; set; }
}
