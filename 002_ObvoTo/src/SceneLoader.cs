/*
 * Builds a tile map under a "Tiles" child from rows split by '|' and cells split by ','. Each cell
 * code other than "0" loads the prefab "Tile" plus that code. Tiles are centred on the origin, 4
 * units apart, with the first row at the largest z. Each tile gets one of four stage-specific
 * materials chosen by its code. Clear removes the previous "Tiles" container first, so repeated
 * View calls replace the map rather than stacking it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneLoader : MonoBehaviour {
    const char COL_DELIMITER = ',';
    const char ROW_DELIMITER = '|';
    const float BLOCK_SIZE = 4f;
    const float BLOCK_HEIGHT = 2f;
    const string TRANSFORM_NAME = "Tiles";
    static Dictionary<string, int> rs;

    public void View(string mapData, StageType stage) {
        Clear();

        GameObject go = new GameObject(TRANSFORM_NAME);
        Transform t = go.transform;
        t.parent = GetComponent<Transform>();
        t.position = Vector3.zero;
        
        // The four materials are loaded once per call and shared by every tile of that kind.
        Material matCorner = LoadCornerMat(stage);
        Material matBorder = LoadBorderMat(stage);
        Material matTile = LoadTileMat(stage);
        Material matBridge = LoadBridgeMat(stage);
        
        string[] rows = mapData.Split(ROW_DELIMITER);
        
        // Example: 5 rows give z of 8, 4, 0, -4 and -8.
        float z = ((rows.Length - 1) / 2f) * BLOCK_SIZE;
        for (int i = 0; i < rows.Length; i++) {
            string[] cols = rows[i].Split(COL_DELIMITER);
            
            float x = -((cols.Length - 1) / 2f) * BLOCK_SIZE;
            for (int j = 0; j < cols.Length; j++) {
                string type = cols[j];
                // The comparison is exact, so a cell with spaces, such as " 0", counts as a tile
                // code.
                if (!type.Equals("0")) {
                    // For example, code "A" loads Prefabs/Map/Tile/TileA.
                    GameObject goChild = CreateBlock(cols[j]);
                    Transform tChild = goChild.transform;
                    tChild.parent = t;
                    tChild.position = new Vector3(x, 0, z);
                    
                    Material mat;
                    switch (type) {
                        case "A":
                        case "C":
                        case "G":
                        case "I":
                            mat = matCorner;
                            break;
                        case "B":
                        case "D":
                        case "F":
                        case "H":
                            mat = matBorder;
                            break;
                        case "J":
                            mat = matBridge;
                            break;
                        default:
                            mat = matTile;    
                            break;
                    }
                    // sharedMaterial assigns the material asset itself rather than a per-renderer
                    // copy.
                    goChild.renderer.sharedMaterial = mat;
                }
                x += BLOCK_SIZE;
            }
            
            z -= BLOCK_SIZE;
        }
    }
    
    public void Clear() {
        // Find searches direct children by name only, so just one "Tiles" child is removed per
        // call.
        Transform t = GetComponent<Transform>().Find(TRANSFORM_NAME);
        if (t != null)
            DestroyImmediate(t.gameObject);
    }
    
    GameObject CreateBlock(string type) {
        return Instantiate(Resources.Load("Prefabs/Map/Tile/Tile" + type)) as GameObject;
    }
    
    Material LoadTileMaterial(StageType stage, string type) {
        // The path is the kind name plus the stage's string form under TileMaterials, for example
        // "TileMaterials/TileCorner" followed by the stage.
        return Resources.Load<Material>("TileMaterials/" + type + stage);
    }
    
    Material LoadCornerMat(StageType stage) {
        return LoadTileMaterial(stage, "TileCorner");
    }
    
    Material LoadBorderMat(StageType stage) {
        return LoadTileMaterial(stage, "TileBorder");
    }
    
    Material LoadTileMat(StageType stage) {
        return LoadTileMaterial(stage, "Tile");
    }
    
    Material LoadBridgeMat(StageType stage) {
        return LoadTileMaterial(stage, "TileBridge");
    }
}
