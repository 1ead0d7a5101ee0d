/*
 * Spins the centre and ring children of a black hole effect about the same local axis, each at its
 * own speed, every frame. With opposite signs they turn against each other.
 */
using UnityEngine;

public class BlackHoleFX : MonoBehaviour
{
    // Aquí arrastraremos los hijos
    public Transform centroBlackHole; 
    public Transform anillo;          
    
    // Velocidades para cada parte (pueden ser negativas para girar en sentido contrario)
    public float velocidadCentro = -30f;
    public float velocidadAnillo = 30f;
    
    // Hacia dónde apunta el eje de tu pantalla 2D. 
    // new Vector3(0, 0, 1) es el eje Z (Adelante y Atrás), que apunta hacia ti.
    public Vector3 ejeDeRotacion = new Vector3(0, 0, 1);

    void Update()
    {
        // Como el padre ya está rotado -90º para ponerse de pie frente a ti,
        // los hijos giran lógicamente sobre su nuevo "eje local Z", creando el remolino plano.
        
        if (centroBlackHole != null)
        {
            // Multiplying by Time.deltaTime makes the speeds degrees per second, so -30 turns the
            // centre one full revolution every 12 seconds.
            centroBlackHole.Rotate(ejeDeRotacion * (velocidadCentro * Time.deltaTime), Space.Self);
        }
        
        if (anillo != null)
        {
            anillo.Rotate(ejeDeRotacion * (velocidadAnillo * Time.deltaTime), Space.Self);
        }
    }
}
