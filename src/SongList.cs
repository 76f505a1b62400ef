/*
 * Serializable song catalog. SongList wraps a list of Song records, and each Song holds a track's
 * ids, names, audio file names and store data.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SongList 
{
    /// <summary>
    /// Starts as an empty list rather than null, so a new SongList can be added to at once.
    /// </summary>
    public List<Song>
        Songs = new List<Song>();
}

[Serializable]
public class Song
{
    public string
    id,
    purchaseID,
    songName,
    artistID,
    artistDisplayName,
    audioFilename,
    audioFilename_Explicit,
    bucketName,
    songStoreName,
    artistStoreName,
    musicStoreLink,
    artistStoreName_Droid = string.Empty,
    songStoreName_Droid = string.Empty;

    public float songTime_Droid;

    /// <summary>
    /// Arguments come in a different order from the fields, with BucketName third. The two _Droid
    /// names lose their empty-string defaults to whatever is passed, null included.
    /// </summary>
    public Song(string Id, string PurchaseID, string BucketName, string SongName, string ArtistID, string ArtistDisplayName, string AudioFilename, string AudioFilename_Explicit, string MusicStoreLink, string SongStoreName, string ArtistStoreName, string SongStoreName_Droid, string ArtistStoreName_Droid, float SongTime_Droid)
    {
        artistStoreName_Droid = ArtistStoreName_Droid;
        songStoreName_Droid = SongStoreName_Droid;
        songTime_Droid = SongTime_Droid;
        id = Id;
        purchaseID = PurchaseID;
        songName = SongName;
        artistID = ArtistID;
        bucketName = BucketName;
        artistDisplayName = ArtistDisplayName;
        audioFilename = AudioFilename;
        audioFilename_Explicit = AudioFilename_Explicit;
        musicStoreLink = MusicStoreLink;
        songStoreName = SongStoreName;
        artistStoreName = ArtistStoreName;
    }

}
