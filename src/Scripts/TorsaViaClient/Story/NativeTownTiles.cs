/*
 * Loads a tile-set definition from a JSON text resource and builds Tilemap tiles from single cells
 * of texture atlases. Create cuts one square cell from the named texture and wraps it in a sprite
 * and a tile with no collider. It appends both to the caller's transient list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Tilemaps;
[System.Serializable] public sealed class NativeTownTileSet { public List<NativeTownTile> tiles; }
[System.Serializable] public sealed class NativeTownTile {
    public NativeTownSprite foreground,background;
}
[System.Serializable] public sealed class NativeTownSprite {
    public string texture; public int col,row,size=32;
}
public static class NativeTownTiles {
    public static NativeTownTileSet Load(string resource){
        var asset=Resources.Load<TextAsset>(resource);
        if(asset==null)throw new System.InvalidOperationException("城镇原图块配置缺失："+resource);
        var result=JsonConvert.DeserializeObject<NativeTownTileSet>(asset.text);
        if(result==null||result.tiles==null)throw new System.InvalidOperationException("城镇图块配置无效："+resource);
        return result;
    }
    public static Tile Create(NativeTownSprite definition,List<Object>transient){
        // A missing definition or an empty texture name yields null, meaning no tile.
        if(definition==null||string.IsNullOrEmpty(definition.texture))return null;
        var texture=Resources.Load<Texture2D>(definition.texture);
        if(texture==null)throw new System.InvalidOperationException("城镇原图集缺失："+definition.texture);
        texture.filterMode=FilterMode.Point; texture.wrapMode=TextureWrapMode.Clamp;
        int cell=definition.size;
        if(cell!=16&&cell!=32)throw new System.InvalidOperationException("城镇原图块尺寸无效");
        // Rows count from the top of the atlas, while texture y starts at the bottom. In a
        // 256-pixel-high atlas with 32-pixel cells, row 0 maps to y 224.
        int x=definition.col*cell,y=texture.height-(definition.row+1)*cell;
        if(x<0||y<0||x+cell>texture.width||y+cell>texture.height)
            throw new System.InvalidOperationException("城镇原图块越界："+definition.texture);
        // Pixels-per-unit equals the cell size, so each tile spans one world unit whether its
        // cells are 16 or 32 pixels.
        var sprite=Sprite.Create(texture,new Rect(x,y,cell,cell),new Vector2(.5f,.5f),cell);
        var tile=ScriptableObject.CreateInstance<Tile>(); tile.sprite=sprite; tile.colliderType=Tile.ColliderType.None;
        transient.Add(sprite); transient.Add(tile); return tile;
    }
}
