/*
 * Teleports the ranger beside its current target for a melee combo. Enter starts the dash
 * animation, the warp hooks and the sound. The first Execute picks a landing spot by probing four
 * places around the target with ground raycasts. It then either moves the ranger there and hands
 * over to the combo state, or falls back to idle. Exit ends the warp and clears the target.
 */
using UnityEngine;

public class RangerComboWarpState : State<OwnRanger>
{
    private const int REALGROUND_MASK = (1 << 0xc);
    private const int groundMask = (1 << 0x8) | (1 << 0xc) | (1 << 0xd) | (1 << 0xe) | (1 << 0x11) | (1 << 0x12) | (1 << 0x13) | (1 << 0x14);
    private GameEntity target;

    /// <summary>
    /// Holds the last probed spot whose ground was on a fallback layer; zero means no such spot was
    /// seen during this warp.
    /// </summary>
    private Vector3 availablePos;
    private IWarper warper;
    private AudioClip warpSFX;

    public RangerComboWarpState(IWarper w)
    {
        warper = w;
        warpSFX = SoundManager.LoadSFX("Gameplay/teleport jasteen");
    }

    public void Enter(OwnRanger ranger)
    {
        ranger.RangerAnimation.Play("Dash");
        warper.OnWarpStart();

        availablePos = Vector3.zero;
        target = ranger.Target.entity;

        SoundManager.PlaySFX(warpSFX, 1f);
    }

    /// <summary>
    /// Casts down from 3 units above pos for 5 units. It returns true only for layers 12 or 14,
    /// while layers 8, 19 and 20 record pos as a fallback and return false.
    /// </summary>
    bool IsEmptyGround(Vector3 pos)
    {
        // empty && ground
        Vector3 origin = pos;
        origin.y += 3f;
        RaycastHit hit;
        if (Physics.Raycast( origin, Vector3.down, out hit, 5f, groundMask))
        {
            var hitGO = hit.transform.gameObject;
            int layer = hitGO.layer;
            if (layer == 12 || layer == 14)
            {
                return true;
            }
            else if (layer == 8 || layer == 19 || layer == 20)
            {
                availablePos = pos;
                return false;
            }
        }
        return false;
    }

    public void Execute(OwnRanger ranger)
    {
        Vector3 tPos = target.Position;
        if (tPos.y < 0)
            tPos.y = 0f;

        Vector3 dir = tPos - ranger.Position;
        dir.y = 0f;
        dir.Normalize();
        // The landing spot sits just inside melee reach. With MeleeSqDistance 4, dist is 1.9, so a
        // target at (0,0,10) seen from the origin gives a first try at (0,0,8.1), plus a second
        // check at (0,0,7.1).
        float dist = Mathf.Sqrt(ranger.MeleeSqDistance) - 0.1f;

        // findpos
        // near MELEE area
        Vector3 pos = tPos - dir*dist;
        // Each side also checks one unit farther out. The order is near side, far side, then the
        // ranger's right and left.
        if (!IsEmptyGround(pos) || !IsEmptyGround(pos - dir))
        {
            pos = tPos + dir*dist;
            if (!IsEmptyGround(pos) || !IsEmptyGround(pos + dir))
            {
                dir = ranger.Right;
                pos = tPos + dir*dist;
                if (!IsEmptyGround(pos) || !IsEmptyGround(pos + dir))
                {
                    pos = tPos - dir * dist;
                    if (!IsEmptyGround(pos) || !IsEmptyGround(pos - dir))
                    {
                        if (availablePos != Vector3.zero)
                        {
                            pos = availablePos;
                        }
                        else
                        {
                            pos = Vector3.zero;
                        }
                    }
                }
            }
        }
        // Zero also stands for no usable spot found.
        if (pos == Vector3.zero)
        {
            ranger.GetFSM().ChangeState( ranger.IdleState);
        }
        else
        {
            ranger.Position = pos;
            ranger.LookAt(tPos - pos);
            ranger.GetFSM().ChangeState(ranger.ComboState);
        }
    }

    public void Exit(OwnRanger ranger)
    {
        warper.OnWarpEnd();
        target = null;
        ranger.RangerAnimation.Stop();
    }
}
