using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Terrain;
using static Navigation;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using UnityEngine;

/// <summary>
/// Helper functions for guiding enemy AI.
/// </summary>
public static class AIHelp
{
    const float _lostR = 4.0f;
    /// <summary>
    /// Squared so it can be compared to DistanceSquared without a square root.
    /// </summary>
    const float _lostR2 = _lostR*_lostR;

    #region Ranging
    /// <summary>
    /// Returns the terrain body found in the direction specified. If there is no terrain body in
    /// the direction specified, null is returned.
    /// </summary>
    public static TerrainBody GroundTerrainBody(FVector2 start, FVector2 dir, out FVector2 hit,
            out FVector2 normal, out Fixture hitFixture, Body ignoreBody)
    {
        if (Misc.RayCastForClosest(start, dir, out hit, out normal, out hitFixture, ignoreBody))
        {
            Body body = hitFixture.Body;
            if (null != body.UserData)
            {
                // Also returns null when the hit body's UserData is not a TerrainBody.
                return body.UserData as TerrainBody;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the square of the distance between the point and node specified
    /// </summary>
    public static float Range2To(FVector2 p, Node n)
    {
            return FVector2.DistanceSquared(p, n.Position);
    }
    #endregion

    /// <summary>
    /// Determine if the path is becoming consistantly decreasing
    /// </summary>
    public static int PathTrend(Node curr)
    {
        int i = 0;
        // Sums the _y change of up to three following nodes relative to curr, e.g. curr _y 5 with
        // next 4, 3, 2 gives -6.
        Node n = curr.Next;
        int t = 0;
        while (i < 3 && !ReferenceEquals(n, null))
        {
            t += n._y - curr._y;
            n = n.Next;
            ++i;
        }

        return t;
    }

    /// <summary>
    /// A pre-processing step to trim indecisive east/west path moves
    /// </summary>
    public static void PathProcess(Node path)
    {
        Node first = null;
        int eswD = 0;
        while (null != path)
        {
            Node next = path.Next;
            if (null != next)
            {
                // Looks for a one-cell diagonal step to one side followed right away by one to the
                // other side. Any other step, including a repeat in the same direction, resets the
                // search.
                if (next._y == (path._y - 1))
                {
                    if (next._x == (path._x + 1))
                    {
                        if (first == null) { first = path; eswD = 1; } else
                        if (eswD == -1)
                        {
                            // Adds nodes one column opposite the first step's direction, starting
                            // from first.
                            first.Append(new Node(first._x - 1, first._y, 0, false, true));
                            first.Append(2, new Node(first._x - 1, first._y - 2, 0, false, true));
                            eswD = 0;
                            first = null;
                        } else { eswD = 0; first = null; }
                    } else
                    if (next._x == (path._x - 1))
                    {
                        if (first == null) { first = path; eswD = -1; } else
                        if (eswD == 1)
                        {
                            first.Append(new Node(first._x + 1, first._y, 0, false, true));
                            first.Append(2, new Node(first._x + 1, first._y - 2, 0, false, true));
                            eswD = 0;
                            first = null;
                        }
                        else { eswD = 0; first = null; }
                    } else
                    {
                        eswD = 0;
                        first = null;
                    }
                } else
                {
                    eswD = 0;
                    first = null;
                }
            }

            path = next;
        }
    }

    #region Path Movement
    public enum PathMoveStatus
    {
        kOK = 0,
        kPathFinished,
        kPathLost
    }

    public struct PathMoveInstruction
    {
        public bool left, right, jump, fall;

        public override string ToString()
        {
            return String.Format("PMI: left->{0} right->{1} jump->{2} fall->{3}", left, right, jump, fall);
        }
    }

    public static Node PathMove(FVector2 pos, Node curr, out PathMoveInstruction pmi, 
            bool grounded, out PathMoveStatus moveStatus)
    {
        pmi = new PathMoveInstruction();

        Node next = curr.Next;
        // Returns null when curr is the last node.
        if (ReferenceEquals(next, null)) { moveStatus = PathMoveStatus.kPathFinished; return null; }

        // Advances at most one node per call, and only while grounded, so the path never moves on
        // mid-air.
        if ((Range2To(pos,next) < Range2To(pos,curr)) && grounded)
        {
            curr = curr.Next; next = curr.Next;
        }

        if (!ReferenceEquals(next, null))
        {
            if (next._jump)
            {
                pmi.jump = true;
                // Jump is dropped when the next node is 3 or more cells lower in _y, or when not
                // grounded.
                if ((next._y <= (curr._y - 3)) || !grounded) { pmi.jump = false; }
            }

            int pox, poy;
            LevelData.Instance.NavWorld.ToCell(pos, out pox, out poy);
            // Falling takes priority over jumping when the next node is lower and the cell under
            // the current position is clear.
            if ((next._y < curr._y) && LevelData.Instance.NavWorld.IsCellClearChecked(pox, poy - 1))
            {
                pmi.fall = true;
                pmi.jump = false;
            }

            if (next._x > curr._x) { pmi.right = true; } else
            if (next._x < curr._x) { pmi.left = true; }
        }

        // Note: This does not check for when enemy has passed the current node but not grabbed the
        // next so it will found be as lost even though I'd expect it to be found
        if ((Range2To(pos, curr) > _lostR2) && grounded)
        {
            moveStatus = PathMoveStatus.kPathLost; return curr;
        }

        moveStatus = PathMoveStatus.kOK;
        return curr;
    }

    /// <summary>
    /// Stop some dude falling off a cliff. Checks for some number of path nodes that are directly
    /// below the lookahead node and stops it going any further if this is true so that the enemy
    /// doesn't jump off
    /// </summary>
    private static bool LookaheadFail(Node lookaheadFrom, int lookaheadRange)
    {
        Node next = lookaheadFrom.Next;
        int c = 0;
        // Both pointers advance together, so each node is compared with its predecessor. The loop
        // stops early once 4 in a row are found.
        for (int i = 0; !ReferenceEquals(next, null) && (c < 4) && (i < lookaheadRange); ++i)
        {
            if ((next._x == lookaheadFrom._x) && (next._y > lookaheadFrom._y))
            {
                ++c;
            } else
            {
                c = 0;
            }

            next = next.Next;
            lookaheadFrom = lookaheadFrom.Next;
        }

        if (c == 4) { return true; }
        return false;
    }
    #endregion

    #region Firing solutions

    public delegate bool CurveEvalCallback(Vector3 pos, float t);

    /// <summary>
    /// Melee weapons aim perfectly
    /// </summary>
    public static void MeleeSolution(out float theta, FVector2 fromPos, FVector2 toPos)
    {
        FVector2 fv = toPos - fromPos;
        theta = Mathf.Atan2(fv.Y, fv.X);
    }

    /// <summary>
    /// Return true if solution can be found
    /// </summary>
    public static bool AirstrikeSolution(out float theta, FVector2 fromPos, FVector2 toPos, Body ignoreBody)
    {
        Vector3 fromVpp = Camera.mainCamera.WorldToViewportPoint(new Vector3(fromPos.X, fromPos.Y, 0));
        Vector3 toVpp = Camera.mainCamera.WorldToViewportPoint(new Vector3(toPos.X, toPos.Y, 0));

        // Aims in viewport space at the target's x on the top edge of the view (y = 1).
        FVector2 fv = new FVector2(toVpp.x,1.0f) - new FVector2(fromVpp.x,fromVpp.y);
        theta = Mathf.Atan2(fv.Y, fv.X);

        // Succeeds only when the ray going up from the target hits nothing.
        if (!Misc.RayCast(toPos, new FVector2(0,1000), ignoreBody))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Always hits...
    /// Return true if something was hit
    /// </summary>
    public static bool LaserSolution(out float theta, FVector2 fromPos, FVector2 toPos)
    {
        FVector2 fv = toPos - fromPos;
        theta = Mathf.Atan2(fv.Y, fv.X);
        return true;
    }
    #endregion

    #region Firing solution for projectile weapons
    /// <summary>
    /// Return true if a solution is found
    /// </summary> 
    /// <param name="speed">Muzzle velocity of projectile</param>
    /// <param name="g">Acceleration due to gravity, g is positive value</param>
    /// <param name="theta">The angle in which the weapon should be orientated</param>
    public static bool ProjectileFiringSolution(float speed, float g, out float theta,
            FVector2 fromPos, FVector2 toPos, Body ignoreBody, bool checkForPlayer)
    {
        theta = 0;
        g = -g;

        FVector2 q = toPos - fromPos; bool sr = (q.X>0);
        // With no gravity the shot is a straight line, and any body crossing it means there is no
        // solution.
        if (g == 0)
        {
            // Assume straight line towards target (there is no arc)
            if (!Misc.RayCast(fromPos, q, ignoreBody))
            {
                theta = (float)Math.Atan2(q.Y, q.X);
                return true;
            }

            return false;
        }

        const int _firingSolutionSegs = 16;

        // The arc is solved as if firing to the right; sr keeps the real side for the trajectory
        // samples and the final mirroring.
        q.X = Math.Abs(q.X);

        float xSq = q.X * q.X;
        float veloSq = speed * speed;
        float vvvv = veloSq * veloSq;

        // A negative value under the square root has no real root, so no launch angle at this
        // speed reaches the target.
        float tRem = vvvv - g*(g*xSq + 2*q.Y*veloSq);
        if(tRem < 0)
        {
            return false;
        }

        float tSq = (float)Math.Sqrt(tRem);
        float tDen = (float)(g * q.X);

        float t0 = (float)Math.Atan((veloSq + tSq) / tDen);
        float t1 = (float)Math.Atan((veloSq - tSq) / tDen);

        // The low angle t1 is checked first with 8 samples; the high angle t0 is checked with 16
        // samples only when the low one fails.
        bool t0fs = ProjectileFiringSolution(q, toPos.Y, speed, g, t1, sr, 8, fromPos, ignoreBody, checkForPlayer);
        bool t1fs = false;
        if (!t0fs)
        {
            t1fs = ProjectileFiringSolution(q, toPos.Y, speed, g, t0, sr, _firingSolutionSegs, fromPos, ignoreBody, checkForPlayer);
        }

        // Angles were solved with q.X made positive, so a target on the left is mirrored here,
        // e.g. 0.3 rad becomes PI - 0.3.
        if (!sr)
        {
            t0 = (float)Math.PI - t0; t1 = (float)Math.PI - t1;
        }

        if (t1fs) { theta = t0; return true; } else
        if (t0fs) { theta = t1; return true; }

        return false;
    }

    /// <summary>
    /// Implementation of bit above
    /// </summary>
    private static bool ProjectileFiringSolution(FVector2 toTarget, float targetY, float speed,
            float g, float theta, bool l2r, int segs, FVector2 fromPos, Body ignoreBody, bool checkForPlayer)
    {
        float ux = speed * Mathf.Cos(theta);
        float uy = speed * Mathf.Sin(theta);

        // Time for the projectile to cover the target's horizontal distance. Dividing by segs - 1
        // makes the last sample land at that time, e.g. x = 10, ux = 5, segs = 8 gives 2 s in
        // steps of 2/7 s.
        float segLadj = toTarget.X / ux;
        float segSample = (segLadj) / (segs - 1);

        float t = 0;
        float l2rM = l2r ? 1.0f : -1.0f; 
        List<FVector2> trajPoints = new List<FVector2>();
        for (int i = 0; i < segs; ++i)
        {
            float vy = (uy * t - (float)(g * t * t) / 2.0f);
            float vx = ux * t * l2rM;
            trajPoints.Add(new FVector2(vx, vy) + fromPos);
            t += segSample;
        }

        for (int i = 0; i < trajPoints.Count-1; ++i)
        {
            FVector2 p0 = trajPoints[i]; FVector2 p1 = trajPoints[i + 1];
            FVector2 hit, normal; Fixture hitFixture;
            // Only the final segment may hit something, and only the Player counts unless
            // checkForPlayer is false. If it hits nothing, this returns false.
            if (i == (trajPoints.Count - 2))
            {
                if (Misc.RayCastForClosest(p0, p1 - p0, out hit, out normal, out hitFixture, ignoreBody))
                {
                    if((hitFixture.Body.UserTag == "Player") || !checkForPlayer)
                    {
                        return true;
                    }
                }

                return false;
            } else
            {
                // Any hit on an earlier segment means the arc is blocked.
                if (Misc.RayCast(p0, p1 - p0, out hit, out normal, out hitFixture, ignoreBody))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Sample points along the trajectory - evaluates for as long as the provided callback
    /// method returns true. Can be used by the callback to do anything needed along trajectory.
    /// </summary>
    public static void EvalProjectileFlight(float speed, float g, float theta, float dt,
                                            CurveEvalCallback fn)
    {
        g = -g;
        float ux = speed * Mathf.Cos(theta);
        float uy = speed * Mathf.Sin(theta);
        float t = 0;
        while (true)
        {
            float y = (uy * t - (float)(g * t * t) / 2.0f);
            float x = ux * t;
            // The callback is the only way out of this loop, so it must eventually return false.
            // Positions are relative to the launch point.
            if (!fn(new Vector3(x, y, 0), t))
            {
                break;
            }

            t += dt;
        }
    }
    #endregion
}
