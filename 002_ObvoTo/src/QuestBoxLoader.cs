/*
 * Lays out a box grid under this object from rows separated by '|', with one character per cell.
 * Any character other than '0' marks a box. The grid is centred on the origin in XZ with cells
 * BLOCK_SIZE apart, and the first row sits at the largest z. Load places empty marker objects,
 * while View instantiates the wooden box prefab under a "Box" container. Both start with Clear,
 * which destroys every child.
 */
using UnityEngine;

public class QuestBoxLoader : MonoBehaviour {
    const char ROW_DELIMITER = '|';
    const float BLOCK_SIZE = 2f;
    const float BLOCK_HEIGHT = 2f;
    const string VIEW_TRANSFORM = "Box";
    
    public void Load(string boxData) {
        Clear();

        Transform t = GetComponent<Transform>();

        string[] rows = boxData.Split(ROW_DELIMITER);
        
        // Centring example: 3 rows give z of 2, 0 and -2, and a 4-character row gives x of -3, -1,
        // 1 and 3.
        float z = ((rows.Length - 1) / 2f) * BLOCK_SIZE;
        for (int i = 0; i < rows.Length; i++) {
            char[] cols = rows[i].ToCharArray();
            
            float x = -((cols.Length - 1) / 2f) * BLOCK_SIZE;
            for (int j = 0; j < cols.Length; j++) {
                if (cols[j] != '0') {
                    // Only an empty positional marker is created here; no visual box.
                    GameObject go = new GameObject ("Box Pos");
                    Transform tt = go.transform;
                    tt.parent = t;
                    // Set after parenting and in world space, so the placement ignores this
                    // object's own position.
                    tt.position = new Vector3(x, 1f, z);
                }
                
                x += BLOCK_SIZE;
            }
            
            z -= BLOCK_SIZE;
        }
    }
    
    public void View(string boxData) {
        Clear();

        GameObject go = new GameObject(VIEW_TRANSFORM);
        Transform t = go.transform;
        t.parent = GetComponent<Transform>();
        t.position = Vector3.zero;

        string[] rows = boxData.Split(ROW_DELIMITER);
        
        float z = ((rows.Length - 1) / 2f) * BLOCK_SIZE;
        for (int i = 0; i < rows.Length; i++) {
            char[] cols = rows[i].ToCharArray();
            
            float x = -((cols.Length - 1) / 2f) * BLOCK_SIZE;
            for (int j = 0; j < cols.Length; j++) {
                if (cols[j] != '0') {
                    GameObject goChild = CreateBox();
                    Transform tChild = goChild.transform;
                    tChild.parent = t;
                    tChild.position = new Vector3(x, 1f, z);
                }
                
                x += BLOCK_SIZE;
            }
            
            z -= BLOCK_SIZE;
        }
    }
    
    public void Clear() {
        // Clear also retags this object, and since Load and View call it, both leave the object
        // tagged "QuestSpawn".
        tag = "QuestSpawn";
        Transform t = GetComponent<Transform>();

        // Children are copied out first so destroying them does not disturb the transform
        // enumeration.
        Transform[] children = new Transform[t.childCount];
        int index = 0;
        foreach (Transform tt in t)
            children[index++] = tt;

        index = 0;
        for (; index < children.Length; index++)
            DestroyImmediate(children[index].gameObject);
    }
    
    GameObject CreateBox() {
        return Instantiate(Resources.Load("Prefabs/Prop/QuestWoodenBox")) as GameObject;
    }
}
