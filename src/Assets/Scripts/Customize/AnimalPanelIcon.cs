/*
 * Loads five icon textures by reading PNG files under Assets/Resources directly from disk. Each
 * file belongs to one AnimalPanelIconType value, and that value is the index into both arrays.
 */
using System.IO;

using UnityEngine;

public class AnimalPanelIcon
{
	public enum AnimalPanelIconType
	{
		DOG		= 0,
		CAT		= 1,
		BARD	= 2,
		RABBIT	= 3,
		HAMSTER	= 4,
	};

	const string IconTextureFolderPath = "Assets/Resources/";
	
	readonly string[] IconTextureNameList = 
	{
		  "imageloadtest101_000.png"
		, "imageloadtest102_000.png"
		, "imageloadtest103_000.png"
		, "imageloadtest104_000.png"
		, "imageloadtest105_000.png"
	};
	
	/// <summary>
	/// Filled by Load; before Load every slot is null.
	/// </summary>
	Texture2D[] iconTextureList;

	// コンストラクタ
	public AnimalPanelIcon()
	{
		iconTextureList = new Texture2D[IconTextureNameList.Length];
	}

	// アイコンテクスチャの取得
	public Texture2D getIconTexture( AnimalPanelIconType type ) { return iconTextureList[(int)type]; }

	byte[] LoadBytes(string path) 
	{
		FileStream fs;
		fs		= new FileStream(path, FileMode.Open);
		BinaryReader br = new BinaryReader(fs);
		byte[] bytes = br.ReadBytes((int)br.BaseStream.Length);
		br.Close();
		return bytes;
	}

	// 全テクスチャのロード
	public void Load()
	{
		// ロード
		for( int index = 0; index < IconTextureNameList.Length; index++ )
		{
			// Each slot gets a texture even when its file is absent, so after Load getIconTexture
			// returns a texture, possibly an empty one. LoadImage resizes the empty texture to fit
			// the image.
			iconTextureList[index] = new Texture2D( 0, 0 );
			if( File.Exists( IconTextureFolderPath + IconTextureNameList[index] ) )	// 開発用の画像が無ければ空のまま
			{
				iconTextureList[index].LoadImage(LoadBytes( IconTextureFolderPath + IconTextureNameList[index] ));
			}
		}
	}
}
