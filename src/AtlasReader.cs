/*
 * Builds a list of icons from a texture and a JSON description found among
 * GamePlay.atlasBundleFiles, picked by the selected level's atlas filename or else by the fixed
 * names "AtlasImage" and "AtlasData". Each JSON entry gives a pixel rectangle, which is turned
 * into a normalized UV rectangle. After the load, AtlasLoaded hands the list and texture to
 * subscribers. The static LoadAtlas finds the scene instance and starts the load.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using System;

public class AtlasReader : MonoBehaviour {
	
	[Serializable]
	public class Icon {
		public string name;
		public Rect coord;
		public Rect UVRect;
	}
	public List<Icon> iconList = new List<Icon>();

	public static event Action<List<Icon>, Texture2D> AtlasLoaded;
	
	Texture2D atlasImage;
	
	public static void LoadAtlas(string atlasName){
		AtlasReader atlasReader = FindObjectOfType(typeof(AtlasReader)) as AtlasReader;
		atlasReader.LoadAtlasFromBundle();
	}
	
	public void LoadAtlasFromBundle() 
	{
		// Bundle assets must be loaded before this runs; otherwise the method only logs and
		// returns.
		if(GamePlay.atlasBundleFiles == null || GamePlay.atlasBundleFiles.Length < 1)
		{
			Debug.LogError("Gameplay.levelBundleFiles not loaded yet...");
			return;
		}
		// The icons of an earlier load are dropped, so the list holds this atlas's icons only.
		iconList.Clear();
		string imageName = Game.Levels[Game.SelectedLevel].AtlasFilename;
		string atlasDataName = imageName + ".png";
		
		var imageAsset = GamePlay.atlasBundleFiles.FirstOrDefault(s => s.name == imageName);		
		if( imageAsset == null)
			imageAsset = GamePlay.atlasBundleFiles.FirstOrDefault(s => s.name == "AtlasImage");
		atlasImage = imageAsset as Texture2D;
		
		var dataAsset = GamePlay.atlasBundleFiles.FirstOrDefault(s => s.name == atlasDataName);
		if( dataAsset == null)
			dataAsset = GamePlay.atlasBundleFiles.FirstOrDefault(s => s.name == "AtlasData");
		TextAsset textFile = dataAsset as TextAsset;

		string jsonString = textFile.ToString();
		var iconArray = JsonReader.Deserialize<Dictionary<string,object>[]>(jsonString);
		foreach(var iconDict in iconArray){
			
			Icon tempIcon = new Icon();
			// Entries without a name or a coord are skipped.
			if(iconDict.ContainsKey("name"))
				tempIcon.name = (string)iconDict["name"];
			else
				continue;
			
			if(iconDict.ContainsKey("coord")){
				Dictionary<string,object> coordDict = iconDict["coord"] as Dictionary<string,object>;
				// X and y accept any numeric type, but width and height are unboxed with (int), so
				// they must deserialize as ints.
				tempIcon.coord = new Rect(Convert.ToSingle(coordDict["x"]),Convert.ToSingle(coordDict["y"]),(int)coordDict["width"],(int)coordDict["height"]);
			}
			else
				continue;

			// Pixel y runs down from the top and UV y runs up, so y is flipped: on a 512x256
			// texture, coord (64,32,128,64) gives UV (0.125,0.625,0.25,0.25).
			float x = tempIcon.coord.x / atlasImage.width;
			float height = tempIcon.coord.height / atlasImage.height;
			float y = (atlasImage.height - (tempIcon.coord.y + tempIcon.coord.height)) / atlasImage.height;
			float width = tempIcon.coord.width / atlasImage.width;	
			tempIcon.UVRect = new Rect (x, y, width, height);			
			iconList.Add(tempIcon);
		}
		// The list passed is the field itself, not a copy.
		if( AtlasLoaded != null )
		{
			AtlasLoaded(iconList,atlasImage);
		}
		
	}

}
