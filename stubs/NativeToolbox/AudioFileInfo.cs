// Stand-in for NativeToolbox's AudioFileInfo: one audio file of the device's media library.
using System;

[Serializable]
public class AudioFileInfo
{
    public string title;  // file name without extension
    public string path;   // full path of the file
}
