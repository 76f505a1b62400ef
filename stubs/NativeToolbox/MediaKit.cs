// Stand-in for NativeToolbox's MediaKit: the device's media library is the audio files of one folder (MediaKit.MediaFolder, set by the host from --media).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace NativeToolbox
{
    public static class MediaKit
    {
        public static string MediaFolder;

        public static List<AudioFileInfo> ExploreAudioFiles()
        {
            var files = AudioFiles().OrderBy(f => f.Name).Select(Info).ToList();
            Debug.Log("MediaKit: " + files.Count + " audio files" + string.Concat(files.Select(f => "\n  " + f.title)));
            return files;
        }

        // The newest audio file of the folder, as a scan of one newly added file finds it (null when there is none).
        public static AudioFileInfo ScanSingleNewMedia()
        {
            var newest = AudioFiles().OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
            Debug.Log("MediaKit: new media: " + (newest == null ? "none" : newest.Name));
            return newest == null ? null : Info(newest);
        }

        static IEnumerable<FileInfo> AudioFiles() => NativeToolboxLib.MediaLibrary.AudioFiles(MediaFolder);

        static AudioFileInfo Info(FileInfo file) => new AudioFileInfo { title = Path.GetFileNameWithoutExtension(file.Name), path = file.FullName };
    }
}

// The plug-in's native side: the scan of the media folder (the game imports the namespace in Game.UpgradesAndCatalog.cs and GamePlay.MedalsAndPause.cs).
namespace NativeToolboxLib
{
    public static class MediaLibrary
    {
        static readonly string[] audioExtensions = { ".mp3", ".m4a", ".aac", ".ogg", ".wav", ".flac" };

        public static IEnumerable<FileInfo> AudioFiles(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return Enumerable.Empty<FileInfo>();
            return new DirectoryInfo(folder).EnumerateFiles().Where(f => audioExtensions.Contains(f.Extension.ToLowerInvariant()));
        }
    }
}
