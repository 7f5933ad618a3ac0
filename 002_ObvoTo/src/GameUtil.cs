/*
 * Shared helpers: a squared distance on the XZ plane, a viewport bounds test, and texture loads
 * from Resources subfolders that return null for a null path.
 */
using UnityEngine;

/// <summary>
/// ゲーム内共通処理
/// </summary>
static class GameUtil
{
    /// <summary>
    /// AとBの距離の２乗を測る
    /// Y無視
    /// </summary>
    public static float GetSqDistance(Vector3 a, Vector3 b)
    {
        float x = a.x - b.x;
        float z = a.z - b.z;
        // For example, a=(1,5,2) and b=(4,0,6) give 9+16=25; the Y difference never counts.
        return x * x + z * z;
    }

    /// <summary>
    /// _viewportPosが画面内に存在するか
    /// </summary>
    public static bool IsSeen(Vector3 viewportPos)
    {
        // The edges 0 and 1 count as visible; z is not checked.
        if (viewportPos.x < 0 || 1 < viewportPos.x
         || viewportPos.y < 0 || 1 < viewportPos.y)
        {
            return false;
        }

        return true;
    }

    public static Texture LoadTexture(string filePath)
    {
        if (filePath == null)
        {
            return null;
        }

        return Resources.Load<Texture>( "Textures/" + filePath );
    }

    /// <summary>
    /// UIの画像は特定のフォルダ下にある必要がある
    /// </summary>
    public static Texture LoadTextureUI(string filePath)
    {
        if (filePath == null)
        {
            return null;
        }

        return Resources.Load<Texture>("Textures/UI/" + filePath);
    }
}
