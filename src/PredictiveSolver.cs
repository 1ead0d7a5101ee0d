/*
 * Finds when a straight-flying projectile of fixed speed meets a target moving at constant
 * velocity, and where that meeting happens. With P as the relative position, V as the target
 * velocity and s as the projectile speed, solving |P + V·t| = s·t gives the quadratic below. When
 * there is no future meeting, it returns false and outputs the target's current position.
 */
using UnityEngine;

public static class PredictiveSolver
{
    public static bool CalculateInterceptionPoint(Vector3 shooterPosition, Vector3 targetPosition, 
                                                 Vector3 targetVelocity, float projectileSpeed, 
                                                 out Vector3 interceptionPoint)
    {
        Vector3 targetRelativePosition = targetPosition - shooterPosition;
        
        // Ecuación cuadrática at^2 + bt + c = 0
        float a = targetVelocity.sqrMagnitude - projectileSpeed * projectileSpeed;
        float b = 2f * Vector3.Dot(targetRelativePosition, targetVelocity);
        float c = targetRelativePosition.sqrMagnitude;

        float d = b * b - 4f * a * c;

        // A negative discriminant means there is no real meeting time, so the projectile can never
        // catch the target.
        if (d < 0f)
        {
            interceptionPoint = targetPosition; // No hay solución real (fuera de alcance)
            return false;
        }

        float t1, t2, t;

        // When a is near 0 the speeds are equal and the equation becomes linear: b·t + c = 0.
        if (Mathf.Abs(a) < 0.0001f) // Si la velocidad del proyectil es casi igual a la del objetivo lineal
        {
            t = -c / b;
            if (t < 0f)
            {
                interceptionPoint = targetPosition;
                return false;
            }
            interceptionPoint = targetPosition + targetVelocity * t;
            return true;
        }

        float sqrtD = Mathf.Sqrt(d);
        // Example: a stationary target 10 m away with speed 20 gives a = -400, b = 0, c = 100, so
        // the roots are 0.5 and -0.5 and t = 0.5 s.
        t1 = (-b - sqrtD) / (2f * a);
        t2 = (-b + sqrtD) / (2f * a);

        // Elegir el tiempo positivo más pequeño (el primer encuentro)
        t = -1f;
        if (t1 > 0f && t2 > 0f)
            t = Mathf.Min(t1, t2);
        else if (t1 > 0f)
            t = t1;
        else if (t2 > 0f)
            t = t2;

        // When neither root is positive, the only meetings lie in the past.
        if (t < 0f)
        {
            interceptionPoint = targetPosition;
            return false;
        }

        interceptionPoint = targetPosition + targetVelocity * t;
        return true;
    }
}
