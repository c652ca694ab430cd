/*
 * Plays the post-game chest sequence: the chest starts 4 units up, eases down over 2.99 s, at 3 s
 * plays its appear animation, and 1.5 s later opens with particles. ChestAnimatorEvents, on a
 * child, forwards OnShowReward to the ChestController above it. That pops one egg per unit of each
 * ZeeEgg reward, waits 1 s, stops the egg loop sound and tells CombatManager the animations are
 * done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ChestAnimatorEvents : MonoBehaviour
{
    public void OnShowReward()
    {
        GetComponentInParent<ChestController>().OnShowReward();
    }
}

public class ChestController : MonoBehaviour
{
    public Animator animator;
    public GameObject Egg;
    public ParticleSystem openSystem;

    public AudioData chestFall;
    public AudioData chestAppear;
    public AudioData chestOpen;
    public AudioData chestPop;
    public AudioData chestLoop;
    GameResultContract _gameFinish;

    private AudioEvent eggLoop;

    public void Initialize(GameResultContract gameFinish)
    {
        this._gameFinish = gameFinish;
        PlayIdle();
        Egg.SetActive(false);
        openSystem.gameObject.SetActive(false);

        var trans = transform;
        var raisedPos = trans.localPosition;
        // Vector3 is a value type, so restPos keeps the placed position after raisedPos is lifted,
        // and the tween returns the chest there.
        var restPos = trans.localPosition;
        raisedPos += new Vector3(0, 4, 0);
        trans.localPosition = raisedPos;
        chestFall?.Play();
        LeanTween.moveLocal(this.gameObject, restPos, 2.99f).setEaseInOutSine();
        // Open fires just after the 2.99 s fall ends, so the appear animation starts once the
        // chest has landed.
        LeanTween.delayedCall(3, Open);
    }

    public void Open()
    {
        StartCoroutine(OpenCor());
    }

    public IEnumerator OpenCor()
    {
        PlayAppear();
        chestAppear?.Play();
        yield return new WaitForSeconds(1.5f);
        chestOpen?.Play();
        PlayOpen();
        openSystem.gameObject.SetActive(true);
        openSystem.Play();
    }

    public void OnShowReward()
    {
        StartCoroutine(ShowRewards());
    }

    IEnumerator ShowRewards()
    {
        float animTime = 0.75f;
        // The first egg skips the Pop trigger and sound; every later egg plays them.
        bool firstPop = false;
        for (int i = 0; i < _gameFinish.rewards.Count; i++)
        {
            if (_gameFinish.rewards[i].itemId == Database.Items.GetItemByType(ItemType.ZeeEgg).itemId)
            {
                // Example: a ZeeEgg reward with amount 3 gives three eggs, each waiting 0.75 +
                // 0.25 = 1 s, so about 3 s before the final 1 s wait.
                for (int j = 0; j < _gameFinish.rewards[i].amount; j++)
                {
                    if (firstPop)
                    {
                        chestPop?.Play();
                        animator.SetTrigger("Pop");
                    }
                    // The previous egg's loop is stopped before a new one starts, so only one loop
                    // sound plays at a time.
                    if (eggLoop != null)
                    {
                        eggLoop.Source.Stop();
                        eggLoop = null;
                    }
                    eggLoop = chestLoop.Play();
                    Egg.transform.localPosition = Vector3.zero;
                    Egg.transform.localScale = Vector3.zero;
                    Egg.gameObject.SetActive(true);
                    LeanTween.scale(Egg, new Vector3(1.5f, 1.5f, 1.5f), animTime);
                    LeanTween.moveLocalY(Egg, 3, animTime).setEaseOutBack();

                    yield return new WaitForSeconds(animTime + 0.25f);

                    firstPop = true;
                }
            }
        }
        yield return new WaitForSeconds(1);

        if (eggLoop != null)
        {
            eggLoop.Source.Stop();
            eggLoop = null;
        }
        CombatManager.Instance.OnAnimationsDone();

    }

    private void PlayIdle()
    {
        animator.SetTrigger("Idle");
    }
    private void PlayAppear()
    {
        animator.SetTrigger("Appear");
    }
    private void PlayOpen()
    {
        animator.SetTrigger("Open");
    }
}
