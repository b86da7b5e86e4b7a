/*
 * Callbacks for a blast animation: mid-way it moves and plays the shared explode particles at this
 * object and destroys each object in Zombies; at the end it destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BlastAnimation : MonoBehaviour
{
    public LinkedList<GameObject> Zombies = new LinkedList<GameObject>();

    public void AnimationEnd()
    {
        Destroy(gameObject);
    }

    public void AnimationMiddle()
    {
        Game.Instance.ParticlesExplode.SetActive(true);
        Game.Instance.ParticlesExplode.transform.position = gameObject.transform.position;
        Game.Instance.ParticlesExplode.GetComponent<ParticleSystem>().Play();

        foreach (GameObject go in Zombies)
        {
            Destroy(go);
        }
    }
}
