/*
 * Computes launch solutions for drag-free projectiles under constant downward gravity. SolveStatic
 * works in the vertical plane through origin and target, using horizontal distance d and height
 * difference h. It either finds the exact speed for the preferred angle or fixes a speed and
 * solves for the two angles that hit. SolveIntercept re-aims again and again at where a
 * constant-velocity target will be after the current flight time. PositionAt follows the same
 * parabola, so an object moved with it along a solution's initialVelocity reaches the aim point.
 */
using System;
using UnityEngine;

[Serializable]
public class BallisticSettings
{
    public float gravityScale = 1f;
    public bool adaptiveSpeed = true;
    public float minSpeed = 15f;
    public float maxSpeed = 40f;
    public float preferredAngle = 65f;
    public float minAngle = 20f;
    public float maxAngle = 80f;
    public bool preferHighArc = true;
    public int iterations = 5;
    public float minHorizontalRange = 5f;

    // Modulo della gravita': deriva da Physics.gravity.y, scalato da gravityScale.
    public float Gravity => Mathf.Abs(Physics.gravity.y) * gravityScale;
}

// Soluzione di tiro: valid resta false quando il bersaglio e' fuori portata.
// Launch solution: valid stays false when the target is out of reach.
public struct BallisticSolution
{
    public bool valid;
    public float speed;
    public float angleDeg;
    public float flightTime;
    public Vector3 aimPoint;
    public Vector3 launchDirection;
    public Vector3 initialVelocity;
}

public static class BallisticPredictor
{
    public static Vector3 PositionAt(Vector3 origin, Vector3 v0, float g, float t)
    {
        // Gravity g is a magnitude, applied along Vector3.down.
        return origin + v0 * t + 0.5f * g * t * t * Vector3.down;
    }

    public static float MaxRange(float speed, float g, float h)
    {
        // A discriminant of zero or less means the speed cannot climb height h at all. For h 0 the
        // result is v squared over g; for example, speed 20 with g 10 gives 40.
        float discriminant = speed * speed - 2f * g * h;
        if (discriminant <= 0f)
        {
            return 0f;
        }
        return speed / g * Mathf.Sqrt(discriminant);
    }

    // Risolve i due angoli di tiro (low/high) per distanza orizzontale d, dislivello h e velocita' speed con
    // gravita' g. Restituisce false se il bersaglio e' fuori portata (discriminante < 0).
    public static bool SolveAngles(float d, float h, float speed, float g, out float low, out float high)
    {
        low = high = 0f;
        if (d < 0.001f || speed <= 0f)
        {
            return false;
        }
        float vSq = speed * speed;
        // Solves tan(angle) = (v^2 ± sqrt(v^4 - g(g d^2 + 2 h v^2))) / (g d); the results are in
        // radians. Example: d 40, h 0, v 20, g 10 gives inside 0, so both angles are atan(1) = 45
        // degrees.
        float inside = vSq * vSq - g * (g * d * d + 2f * h * vSq);
        if (inside < 0f)
        {
            return false;
        }
        float sqrtInside = Mathf.Sqrt(inside);
        low = Mathf.Atan((vSq - sqrtInside) / (g * d));
        high = Mathf.Atan((vSq + sqrtInside) / (g * d));
        return true;
    }

    public static BallisticSolution SolveStatic(Vector3 origin, Vector3 aimPoint, BallisticSettings settings)
    {
        // An early return hands back this solution with valid left false and only aimPoint set.
        var solution = new BallisticSolution { aimPoint = aimPoint };
        Vector3 toTarget = aimPoint - origin;
        Vector3 flatToTarget = new Vector3(toTarget.x, 0f, toTarget.z);
        float d = flatToTarget.magnitude;
        float h = toTarget.y;
        float g = settings.Gravity;

        if (d < settings.minHorizontalRange)
        {
            return solution;
        }

        Vector3 horizDir = flatToTarget / d;
        float minRad = settings.minAngle * Mathf.Deg2Rad;
        float maxRad = settings.maxAngle * Mathf.Deg2Rad;

        // Velocita' adattiva: prova prima l'angolo preferito con la velocita' che colpisce esattamente il bersaglio.
        float speed;
        if (settings.adaptiveSpeed)
        {
            float radPre = settings.preferredAngle * Mathf.Deg2Rad;
            float cosPre = Mathf.Cos(radPre);
            // Comes from rearranging y = d tan(a) - g d^2 / (2 v^2 cos^2 a), which gives v^2 = g
            // d^2 / (2 cos^2 a (d tan a - h)). When term is zero or negative, the preferred line
            // passes at or below the target and no speed works. Example: d 40, h 0, a 45, g 10
            // gives term 40 and vFree 20.
            float term = 2f * cosPre * cosPre * (d * Mathf.Tan(radPre) - h);
            bool positive = term > 0.0001f;
            float vFree = positive ? Mathf.Sqrt(g * d * d / term) : float.MaxValue;
            if (positive && vFree >= settings.minSpeed && vFree <= settings.maxSpeed
                && radPre >= minRad && radPre <= maxRad)
            {
                return Build(origin, horizDir, vFree, radPre, d, aimPoint);
            }
            // A required speed below the minimum falls back to minSpeed; every other case,
            // including an unusable angle, uses maxSpeed.
            speed = vFree < settings.minSpeed ? settings.minSpeed : settings.maxSpeed;
        }
        else
        {
            speed = settings.maxSpeed;
        }

        if (!SolveAngles(d, h, speed, g, out float lowAngle, out float highAngle))
        {
            return solution;
        }

        float radPreferred = settings.preferHighArc ? highAngle : lowAngle;
        float radFallback = settings.preferHighArc ? lowAngle : highAngle;
        float rad = radPreferred;
        // The preferred arc is tried first, then the other; an angle outside the min and max range
        // makes the solve fail.
        if (rad < minRad || rad > maxRad)
        {
            rad = radFallback;
        }
        if (rad < minRad || rad > maxRad)
        {
            return solution;
        }
        return Build(origin, horizDir, speed, rad, d, aimPoint);
    }

    public static BallisticSolution SolveIntercept(Vector3 origin, Vector3 targetPos, Vector3 targetVel, BallisticSettings settings)
    {
        // The first guess aims at the target's current position. Each later pass aims where the
        // target will be after the latest flight time. For example, a 3 second flight at 2 units
        // per second leads by 6 units.
        BallisticSolution solution = SolveStatic(origin, targetPos, settings);
        if (!solution.valid)
        {
            return solution;
        }

        for (int i = 0; i < settings.iterations; i++)
        {
            Vector3 advanced = targetPos + targetVel * solution.flightTime;
            BallisticSolution next = SolveStatic(origin, advanced, settings);
            if (!next.valid)
            {
                // The predicted point may be out of reach even when the current position is not;
                // that invalid result is returned.
                return next;
            }

            // Stops once the flight time changes by less than 5 milliseconds, or after the set
            // number of iterations.
            bool converged = Mathf.Abs(next.flightTime - solution.flightTime) < 0.005f;
            solution = next;
            if (converged)
            {
                break;
            }
        }

        return solution;
    }

    private static BallisticSolution Build(Vector3 origin, Vector3 flatDir, float speed, float angleRad, float d, Vector3 aimPoint)
    {
        // Flight time is d divided by horizontal speed. For example, 40 at speed 20 and 45 degrees
        // gives 40 / 14.14, about 2.83 seconds.
        Vector3 launch = flatDir * Mathf.Cos(angleRad) + Vector3.up * Mathf.Sin(angleRad);
        return new BallisticSolution
        {
            valid = true,
            speed = speed,
            angleDeg = angleRad * Mathf.Rad2Deg,
            flightTime = d / (speed * Mathf.Cos(angleRad)),
            aimPoint = aimPoint,
            launchDirection = launch,
            initialVelocity = launch * speed
        };
    }
}
