namespace Biometric.Core.Models;

public class FingerprintTemplate
{
    /// <summary>
    /// Base64-encoded
    /// </summary>
    public string? Template { get; set; }
    
    /// <summary>
    /// Raw image bytes kept next to the Base64 template text.
    /// </summary>
    public byte[]? ImageBuffer { get; set; }

    /// <summary>
    /// The image's size in pixels, one byte a pixel.
    /// </summary>
    public int Width { get; set; }

    public int Height { get; set; }
}
