/*
 * Plays a boss death. RunLogic can start the particle root, and it can swap the base model for the
 * explosion model with a sound. OnBossGoreDone sinks and hides the explosion model, and Reset
 * restores the living base model. TestExplosion only marks the animator dead and fires Hurt.
 */
using UnityEngine;

public class BossBehaviour : MonoBehaviour
{
    public bool swapModels;
    public bool playParticle;

    public GameObject BaseModel;
    public GameObject ExplosionModel;
    public GameObject ParticleRoot;

    void Awake()
    {
        
    }
    
    public void TestExplosion()
    {
        GetComponent<BodyBehaviour>().SetAnimationState("IsAlive", false);
        GetComponent<BodyBehaviour>().TriggerAnimation(BodyBehaviour.AnimationType.Hurt);
    }

    public void TestExplosionInstant()
    {
        RunLogic();
    }
    
    /// <summary>
    /// Unity also calls a method with this name in the editor when the component is added or reset.
    /// Rebind returns the Animator to its default state.
    /// </summary>
    public void Reset()
    {
        BaseModel.SetActive(true);
        GetComponent<BodyBehaviour>().SetAnimationState("IsAlive", true);
        GetComponent<BodyBehaviour>().Animator.Rebind();
    }

    public void RunLogic()
    {
        if (playParticle)
        {
            ParticleRoot.SetActive(true);
            ParticleRoot.GetComponent<ParticleSystem>().Play();
        }
        if (swapModels)
        {
            ExplosionModel.transform.localPosition = Vector3.zero;
            BaseModel.SetActive(false);
            ExplosionModel.SetActive(true);
            
            Database.Audio.BossExplode.Play();
        }
    }
    
    public void OnBossGoreDone()
    {
        // Moves the model 13 units down in local space over 2 seconds, then deactivates it.
        LeanTween.moveLocalY(ExplosionModel, ExplosionModel.transform.localPosition.y - 13, 2).setOnComplete(() =>
        {
            ExplosionModel.SetActive(false);
        });
    }
}
