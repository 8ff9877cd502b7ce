/*
 * Drives idle facial animation on an avatar: random eye glances, periodic blinks and a rotating
 * set of expression morphs, each built from DOTween tweens chained through their completion
 * callbacks. AddRandomEyesToFigure first builds a name-to-guid table of the avatar's expression
 * morphs from a catalog search. It then clones the eye bones, picks out blink, teeth and
 * expression morphs by name, and starts each loop once its morphs are set. All state is static, so
 * the fields describe one avatar at a time, and each tween field holds the latest link of its
 * chain, which is what Pause, Play and Stop act on. Stop clears ShouldMove, so each chain resets
 * its value to zero and ends instead of scheduling its next step.
 */
using Bradaza;
using Bradaza.Asset;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace BradazaImplementationFramework
{
    public class BradazaRandomEyesControl
    {
        /// <summary>
        /// Maps catalog morph name to guid for the current avatar. It is rebuilt by
        /// AddAllMorphsInCategory and searched by value to turn a guid back into a name.
        /// </summary>
        public static Dictionary<string, string> nameGuidDict = new Dictionary<string, string>();
        /// <summary>
        /// Guards the countdown that AddRandomEyesToFigure shares among the completion handlers of
        /// its morph jobs.
        /// </summary>
        protected static object _counterLock = new object();
        /// <summary>
        /// Each tween field is overwritten whenever its chain moves on, so it refers to the step
        /// currently running or waiting.
        /// </summary>
        private static Tweener expressionTween;
        private static Tweener leftEyeTween;
        private static Tweener rightEyeTween;
        private static Tweener blinkTween;
        public static bool isPaused = false;
        /// <summary>
        /// Checked in the completion callbacks: true lets a chain schedule its next step, and false
        /// makes it reset to neutral and end.
        /// </summary>
        private static bool ShouldMove = true;
        private static AvatarItem currentAvatarItem;
        /// <summary>
        /// Name fragments that qualify a morph for the random expression loop, each with the peak
        /// blend-shape weight it is tweened to. Most peak at 100, while matches on Smile and
        /// Surprised stop at 50 and 20.
        /// </summary>
        private static Dictionary<string, float> randomExpressionFilter = new Dictionary<string, float>
        {
            {"Happy", 100 },{"Pleased", 100 },{"Desire", 100 },{"Confused", 100}, {"Tired", 100} ,{"Incredulous", 100 }
            ,  {"Ignore", 100 }, {"Bereft", 100 }, {"Snarl", 100 }, {"Bored", 100 }, {"Sarcastic", 100 }, { "Smile", 50 }, {"Surprised", 20 },
            {"Fierce", 100 }, {"Pouty", 100 }, {"Confident", 100 }
        };

        /// <summary>
        /// Guids of expressions whose names match a filter key; these are what RunRandomExpressions
        /// cycles through.
        /// </summary>
        private static List<string> expressionGuids = new List<string>();
        /// <summary>
        /// Guids of every expression that is not a blink, look or teeth morph, whether or not it
        /// matches the filter; exposed through GetAllExpressionGuids.
        /// </summary>
        private static List<string> allExpressionGuids = new List<string>();
        private static string currentBlinkExpression = string.Empty;
        private static Transform currentLeftEye;
        private static Transform currentRightEye;


        /// <summary>
        /// Starts a catalog search for the avatar's morphables, then queues a main-thread job,
        /// declared as depending on that search, whose function reads the search result. It keeps
        /// only entries whose Regions include the category. Entries are keyed by Name, so two
        /// entries with the same name leave the guid of the one seen last.
        /// </summary>
        private static Job AddAllMorphsInCategory(string category, AvatarItem avatar)
        {

            Job job = new Job();

            job.name = "AddAllMorphsInCategory:" + category;
            job.mainThread = true;
            var searchJob = Bradaza.Catalog.SearchForMorphables(avatar);

            job.function += (Job myJob) =>
            {
                // Clearing first means the table reflects only the avatar being searched now.
                nameGuidDict.Clear();
                var rigGuid = avatar.BodyManager.GetRigItem().BradazaGuid;
                var baseGuid = avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0).BradazaGuid;
                var searchResult = ((ApiJobWithResult<List<CatalogEntry>, Bradaza.Catalog.CatalogError>)searchJob).GetResult();
                foreach (var catalogItem in searchResult)
                {
                    if (catalogItem.Regions.Contains(category))
                    {
                        nameGuidDict[catalogItem.Name]= catalogItem.Guid;
                    }
                }
                Debug.Log("Found: " + nameGuidDict.Count + " expressions for avatar: " + avatar.name);
               
                return true;

            };
            job.DependsOn(searchJob);
            MainQueue.Instance.Push(job);
            return job;

        }


        /// <summary>
        /// Runs one blink cycle. After a random 2 to 7 second wait the lid closes to weight 100 in
        /// 0.05 s; after a further 0.05 s it reopens to 0 in 0.05 s, and the method calls itself to
        /// schedule the next blink. An empty guid ends the loop before any tween is made.
        /// </summary>
        private static void RunRandomBlink(SkinnedMeshRenderer avatarItem, string blinkGuid)
        {
            if (string.IsNullOrEmpty(blinkGuid))
            {
                return;
            }
            float tweenTimeToWait = UnityEngine.Random.Range(2f, 7f);

            blinkTween = DOVirtual.Float(0f, 100, 0.05f, (args) =>
            {
                // The blend shape is looked up by using the morph guid as its name on the shared
                // mesh.
                avatarItem.SetBlendShapeWeight(avatarItem.sharedMesh.GetBlendShapeIndex(blinkGuid), args);
            }).SetDelay(tweenTimeToWait).OnComplete(() =>
            {
                if (ShouldMove)
                {
                    blinkTween = DOVirtual.Float(100, 0f, 0.05f, (args2) =>
                    {
                        avatarItem.SetBlendShapeWeight(avatarItem.sharedMesh.GetBlendShapeIndex(blinkGuid), args2);
                    }).SetDelay(0.05f).OnComplete(() =>
                    {
                        if (ShouldMove)
                        {
                            RunRandomBlink(avatarItem, blinkGuid);
                        }
                    });
                }
                else
                {
                    
                    // After Stop the closed lid is set straight back to 0 instead of reopening
                    // through a tween.
                    avatarItem.SetBlendShapeWeight(avatarItem.sharedMesh.GetBlendShapeIndex(blinkGuid), 0);
                }

            });
        }

        /// <summary>
        /// Both eyes get the same random values, so they move as a pair. Each turns to a target
        /// between -12 and 12 on local X and between -2 and 2 on local Y, over up to 0.5 s after a
        /// 1 to 5 s wait. It then holds for 0.5 to 2 s and rotates back to zero.
        /// </summary>
        private static void RunRandomEyes(Transform LeftEyeBone, Transform RightEyeBone)
        {
            float RandomTiltY = -2f;
            float RandomTiltYMax = 2f;
            float RandomTurn = -12f;
            float RandomTurnMax = 12;
            float RandomTurnValue = UnityEngine.Random.Range(RandomTurn, RandomTurnMax);
            float RandomTiltYValue = UnityEngine.Random.Range(RandomTiltY, RandomTiltYMax);
            float eyeMoveTime = UnityEngine.Random.Range(0.0f, 0.5f);
            float eyeStopTime = UnityEngine.Random.Range(0.5f, 2f);
            float tweenTimeToWait = UnityEngine.Random.Range(1f, 5f);
          
            leftEyeTween = LeftEyeBone.DOLocalRotate(new Vector3(RandomTurnValue, RandomTiltYValue, 0f), eyeMoveTime).SetDelay(tweenTimeToWait).OnComplete(() =>
            {
                if (ShouldMove)
                {
                    
                    leftEyeTween = LeftEyeBone.DOLocalRotate(new Vector3(0f, 0f, 0f), eyeMoveTime).SetDelay(eyeStopTime).OnComplete(() =>
                    {
                       
                    });
                }
                else
                {
                    // With ShouldMove false the eye snaps back to its rest rotation instead of
                    // tweening home.
                    LeftEyeBone.transform.localEulerAngles = Vector3.zero;
                }

            });

            rightEyeTween = RightEyeBone.DOLocalRotate(new Vector3(RandomTurnValue, RandomTiltYValue, 0f), eyeMoveTime).SetDelay(tweenTimeToWait).OnComplete(() =>
            {
                if (ShouldMove)
                {
                    rightEyeTween = RightEyeBone.DOLocalRotate(new Vector3(0f, 0f, 0f), eyeMoveTime).SetDelay(eyeStopTime).OnComplete(() =>
                    {
                        if (ShouldMove)
                        {
                            // Only the right eye's return chain calls the method again, which
                            // restarts both eyes together.
                            RunRandomEyes(LeftEyeBone, RightEyeBone);
                        }
                    });
                }
                else
                {
                    RightEyeBone.transform.localEulerAngles = Vector3.zero;
                }

            });
        }

        /// <summary>
        /// Chooses the next expression at random without repeating the one just shown. With three
        /// guids and previousIndex 1, intsToUse is [0, 2], the integer Random.Range(0, 2) yields 0
        /// or 1, and the pick is guids[0] or guids[2]. It then waits 2 to 7 s, fades in over 0.1 to
        /// 0.5 s, holds 1 to 3 s, fades out and recurses with the index it used.
        /// </summary>
        private static void RunRandomExpressions(SkinnedMeshRenderer avatarItem, List<String> guids, int previousIndex = -1)
        {
            List<int> intsToUse = new List<int>();
            for(int i = 0; i < guids.Count; i++)
            {
                if(i != previousIndex)
                {
                    intsToUse.Add(i);
                }
            }
            // Ends the loop when nothing is left to pick: either the list is empty, or it holds a
            // single guid that was also the previous one.
            if (intsToUse.Count <= 0)
            {
                return;
            }
            int newExpressionInt = UnityEngine.Random.Range(0, intsToUse.Count);
            var finalExpressionInt = intsToUse[newExpressionInt];
            string expressionToUse = guids[finalExpressionInt];
            float tweenTimeToWait = UnityEngine.Random.Range(2f, 7f);
            float timeToTweenExpression = UnityEngine.Random.Range(0.1f, 0.5f);
            float timeToStayWithExpression = UnityEngine.Random.Range(1f, 3f);

            // The guid is mapped back to its name so the filter table can supply the peak weight;
            // for example, a name matched only by Surprised peaks at 20.
            var expressionName =  nameGuidDict.FirstOrDefault(x => x.Value == expressionToUse).Key;

            float amount = randomExpressionFilter.FirstOrDefault(x => expressionName.Contains(x.Key)).Value;
           

            expressionTween = DOVirtual.Float(0f, amount, timeToTweenExpression, (args) =>
            {
                avatarItem.SetBlendShapeWeight(avatarItem.sharedMesh.GetBlendShapeIndex(expressionToUse), args);
            }).SetDelay(tweenTimeToWait).OnComplete(() =>
            {
                if (ShouldMove)
                {
                   
                    expressionTween = DOVirtual.Float(amount, 0f, timeToTweenExpression, (args2) =>
                    {
                        avatarItem.SetBlendShapeWeight(avatarItem.sharedMesh.GetBlendShapeIndex(expressionToUse), args2);
                    }).SetDelay(timeToStayWithExpression).OnComplete(() =>
                    {
                        if (ShouldMove)
                        {
                            // Passing the index used now keeps the next pick from repeating it.
                            RunRandomExpressions(avatarItem, guids, finalExpressionInt);
                        }
                    });
                }
                else
                {
                    // When Stop completes the fade-in with ShouldMove false, the morph drops
                    // straight to zero and the loop ends.
                    avatarItem.SetBlendShapeWeight(avatarItem.sharedMesh.GetBlendShapeIndex(expressionToUse), 0f);
                }
            });
        }



        /// <summary>
        /// Freezes whichever step each chain is on, including pending delays, and records the pause
        /// for Play.
        /// </summary>
        public static void Pause()
        {
            expressionTween.Pause();
            leftEyeTween.Pause();
            rightEyeTween.Pause();
            blinkTween.Pause();
            isPaused = true;
        }

        public static void Play()
        {
            // Play only resumes after a Pause, so calling it while the loops are running does
            // nothing.
            if (isPaused)
            {
                isPaused = false;
                expressionTween.Play();
                leftEyeTween.Play();
                rightEyeTween.Play();
                blinkTween.Play();
            }
        }

        /// <summary>
        /// ShouldMove must be cleared before the tweens are completed. Complete(true) fires their
        /// OnComplete callbacks, which then reset blend shapes and eye rotations to zero instead of
        /// scheduling the next step.
        /// </summary>
        public static void Stop()
        {
            ShouldMove = false;

            expressionTween.Complete(true);
            leftEyeTween.Complete(true);
            rightEyeTween.Complete(true);
            blinkTween.Complete(true);
        }

        public static void Restart()
        {
        }

        /// <summary>
        /// Reverse lookup by value over nameGuidDict; it returns null when no entry has the guid.
        /// </summary>
        public static string GetExpressionName(string guid)
        {
            var ExpressionName = nameGuidDict.FirstOrDefault(x => x.Value == guid).Key;
            return ExpressionName;
        }

        /// <summary>
        /// Returns the live list, which AddRandomEyesToFigure clears and refills on each call.
        /// </summary>
        public static List<string> GetAllExpressionGuids()
        {
            return allExpressionGuids;
        }


        /// <summary>
        /// Re-enables ShouldMove so loops stopped earlier can run again, then chains two jobs: the
        /// morph-table job, whose success handler does the setup, and an outer job queued behind
        /// it. Setup locates and clones the eye bones, starts the eye loop, prepares the blink and
        /// teeth morphs, and sorts the expressions before starting their loop.
        /// RandomEyesDoneBeingAdded receives false if the table job fails or no left eye bone is
        /// found, and true once setup has issued its morph requests.
        /// </summary>
        public static Job AddRandomEyesToFigure(AvatarItem avatarItem, Action<bool> RandomEyesDoneBeingAdded)
        {
            ShouldMove = true;
            var job = new Job();
            job.name = "AddRandomEyesToFiguer:" + ((avatarItem != null) ? avatarItem.BradazaGuid : string.Empty);
            var addMorphablesJob = BradazaRandomEyesControl.AddAllMorphsInCategory("Expressions", avatarItem);
            addMorphablesJob.mainThread = true;
            addMorphablesJob.OnJobFailed += (myJob) => RandomEyesDoneBeingAdded?.Invoke(false);
            addMorphablesJob.OnJobSuccess += (myJob) =>
            {

                currentAvatarItem = avatarItem;

                // The first mesh of the base figure is the one whose blend shapes the blink and
                // expression tweens drive, and whose root bone is searched for the eyes.
                var skinnedRenderer = avatarItem.BodyManager.BaseFigure.Meshes.Values[0].GetComponent<SkinnedMeshRenderer>();


                // Eye bones are tried under three names in turn: lEye, then Eye_L, then l_eye_JNT.
                var leftEye = skinnedRenderer.rootBone.GetComponentsInChildren<Transform>().Where(b => b.name == "lEye").FirstOrDefault();
                if (leftEye == null)
                {
                    leftEye = skinnedRenderer.rootBone.GetComponentsInChildren<Transform>().Where(h => h.name == "Eye_L").FirstOrDefault();
                }
                if (leftEye == null)
                {
                    leftEye = skinnedRenderer.rootBone.GetComponentsInChildren<Transform>().Where(m => m.name == "l_eye_JNT").FirstOrDefault();
                }
                if (leftEye == null)
                {
                    Debug.LogWarning("Unable to locate eye bones, aborting eye movements");
                    job.CompleteWithFailure();
                    RandomEyesDoneBeingAdded?.Invoke(false);
                    return;
                }

                // The tweens rotate this copy, placed under the same parent at the bone's local
                // position with zero rotation, while the real bone is handed to the EyeMovements
                // component as EyeToMove.
                GameObject leftEyeEmpty = GameObject.Instantiate(leftEye.gameObject);
                leftEyeEmpty.transform.SetParent(leftEye.parent, false);
                leftEyeEmpty.transform.localPosition = leftEye.transform.localPosition;
                leftEyeEmpty.transform.localEulerAngles = Vector3.zero;
                var leftEyeMover = leftEyeEmpty.gameObject.AddComponent<EyeMovements>();
                leftEyeMover.EyeToMove = leftEye;

                var rightEye = skinnedRenderer.rootBone.GetComponentsInChildren<Transform>().Where(p => p.name == "rEye").FirstOrDefault();
                if (rightEye == null)
                {
                    rightEye = skinnedRenderer.rootBone.GetComponentsInChildren<Transform>().Where(t => t.name == "Eye_R").FirstOrDefault();
                }
                if (rightEye == null)
                {
                    rightEye = skinnedRenderer.rootBone.GetComponentsInChildren<Transform>().Where(x => x.name == "r_eye_JNT").FirstOrDefault();
                }
                GameObject rightEyeEmpty = GameObject.Instantiate(rightEye.gameObject);
                rightEyeEmpty.transform.SetParent(rightEye.parent, false);
                rightEyeEmpty.transform.localPosition = rightEye.transform.localPosition;
                rightEyeEmpty.transform.localEulerAngles = Vector3.zero;
                var rightEyeMover = rightEyeEmpty.gameObject.AddComponent<EyeMovements>();
                rightEyeMover.EyeToMove = rightEye;
                currentLeftEye = leftEyeEmpty.transform;
                currentRightEye = rightEyeEmpty.transform;
                RunRandomEyes(leftEyeEmpty.transform, rightEyeEmpty.transform);


                // Mess with the blinks here
                currentBlinkExpression = string.Empty;
                string blinkGuid = string.Empty;

                
                // If several names contain Blink, the guid of the last one enumerated is used.
                foreach (var item in nameGuidDict)
                {
                    if (item.Key.Contains("Blink"))
                    {
                        blinkGuid = item.Value;

                    }
                }

                if (blinkGuid != string.Empty)
                {
                    currentBlinkExpression = blinkGuid;
                    // The blink morph is first set to weight 0, and the blink loop starts only
                    // from that job's final callback, routed back through Dispatcher.InvokeAsync.
                    var blinkMojo = avatarItem.MorphableManager.SetMorph(blinkGuid, 0f);

                    blinkMojo.OnJobPostFinally += (args) =>
                    {
                        Dispatcher.InvokeAsync(() =>
                        {
                            RunRandomBlink(skinnedRenderer, blinkGuid);
                        });
                    };
                }

                string teethGuid = string.Empty;
                foreach (var item in nameGuidDict)
                {
                    if (item.Key.Contains("Teeth"))
                    {
                        teethGuid = item.Value;
                    }
                }

                if (teethGuid != string.Empty)
                {
                    // A teeth morph, if found, is set to 1, and nothing here changes it
                    // afterwards.
                    avatarItem.MorphableManager.SetMorph(teethGuid, 1f);
                }

                expressionGuids.Clear();
                allExpressionGuids.Clear();
                // Names containing Blink, Look or Teeth are left out of both lists. Every other
                // morph goes into allExpressionGuids, and only those whose name contains a filter
                // key also go into expressionGuids.
                foreach (var item in nameGuidDict)
                {
                    if (!item.Key.Contains("Blink") && !item.Key.Contains("Look") && !item.Key.Contains("Teeth"))
                    {
                        bool verified = false;
                        foreach (var express in randomExpressionFilter)
                        {
                            if (item.Key.Contains(express.Key))
                            {
                                verified = true;
                            }
                        }
                        if (verified)
                        {
                            expressionGuids.Add(item.Value);

                        }
                        allExpressionGuids.Add(item.Value);
                    }
                }

                var totalLeftExpressions = expressionGuids.Count;
                // Countdown of pending expression morph jobs, captured by every handler below and
                // decremented under the lock. With three expressions it goes 3, 2, 1, 0, and only
                // the handler that takes it below 1 starts the expression loop. With no filtered
                // expressions the loop below never runs and no expression animation starts.
                int currentExpressionCount = totalLeftExpressions;

                foreach (var expression in expressionGuids)
                {
                    var morph = avatarItem.MorphableManager.SetMorph(expression, 0f);

                    morph.OnJobPostFinally += (args) =>
                    {
                        lock (_counterLock)
                        {
                            currentExpressionCount -= 1;
                            if (currentExpressionCount < 1)
                            {

                                Dispatcher.InvokeAsync(() =>
                                {
                                    Debug.Log("Done Adding expressions to figure");
                                    RunRandomExpressions(skinnedRenderer, expressionGuids);

                                });

                            }
                        }
                    };
                }
                // Invoked as soon as the morph requests are issued and before their jobs finish,
                // so the blink and expression loops may start after the caller is told setup
                // succeeded.
                RandomEyesDoneBeingAdded?.Invoke(true);
            };
            // The outer job is queued behind the table job and is what callers receive to track
            // completion.
            job.DependsOn(addMorphablesJob);
            MainQueue.Instance.Push(job);
            return job;
        }


    }
}
