/*
 * Checks whether the current user owns the figure, cloth and hair items used in the scene, and
 * reports the outcome as a job result. OwnsAsset compares one GUID against a static cache of
 * purchased GUIDs, and fetches that cache from the shop while it is empty. ValidateAvatarAssets
 * runs one OwnsAsset job per item under an avatar and merges the outcomes. Each ValidatorJob
 * carries the owned flag as its result and the unowned scene items as its error.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Bradaza.Net;

namespace Bradaza.Asset
{
    public static class AssetValidator
    {
        
        /// <summary>
        /// Shared by every check and only ever appended to, so once it is non-empty no later
        /// purchase fetch is started.
        /// </summary>
        static List<string> ownedAssets = new List<string>();

        public static ValidatorJob OwnsAsset(string guid)
        {
            ValidatorJob job = new ValidatorJob() {name = "Validator.HasAsset:"+guid, mainThread=true};
            // The cache is filled only in the fetch's success handler, so a user with no purchases
            // triggers a new request on every call.
            if (ownedAssets.Count <= 0)
            {
                var req = GetPurchasedAssets();
                job.DependsOn(req);
            }

            job.OnJobSuccess += (Job a) =>
            {
                job.isOwned = ownedAssets.Contains(guid);

                if (!job.isOwned)
                {
                    // A missing GUID maps to every scene object carrying it, not just the instance
                    // that was asked about.
                    job.unownedAssets = FindAssetInScene(guid);
                }
            };

            MainQueue.Instance.Push(job);
            return job;
        }

        public static ValidatorJob ValidateAvatarAssets(AvatarItem avatar)
        {
            ValidatorJob job = new ValidatorJob() { name = "Validator.ValidateAvatarAssets:" + avatar.BradazaGuid, mainThread = true };
            List<ItemBase> avatarsUnownedAssets = new List<ItemBase>();
            List<ValidatorJob> validatorJobs = new List<ValidatorJob>();

            List<ItemBase> assetBases = new List<ItemBase>();
            // Only these three component types are checked, and other ItemBase subclasses under
            // the avatar are ignored.
            assetBases.AddRange(avatar.GetComponentsInChildren<FigureItem>());
            assetBases.AddRange(avatar.GetComponentsInChildren<ClothItem>());
            assetBases.AddRange(avatar.GetComponentsInChildren<HairItem>());

            foreach (var assetBase in assetBases)
            {
                var ownsAsset = OwnsAsset(assetBase.BradazaGuid);
                validatorJobs.Add(ownsAsset);
                job.DependsOn(ownsAsset);
            }

            job.OnJobSuccess += (Job a) =>
            {
                // The avatar starts as owned and becomes unowned if any child job reports false.
                // An avatar with no items counts as owned, and unownedAssets stays null.
                job.isOwned = true;

                foreach (ValidatorJob ownsAsset in validatorJobs)
                {
                    if (!ownsAsset.isOwned)
                    {
                        job.isOwned = false;
                        // Each child job searches the whole scene. For example, one unowned GUID
                        // on 3 scene objects that is used by two avatar items adds 6 entries.
                        avatarsUnownedAssets.AddRange(ownsAsset.unownedAssets);
                    }
                }

                if (!job.isOwned)
                {
                    job.unownedAssets = avatarsUnownedAssets.ToArray();
                }
            };
            
            MainQueue.Instance.Push(job);
            return job;
        }

        static GetPurchasedProductsJob GetPurchasedAssets()
        {
            var req = Shop.GetPurchasedProducts();
            req.OnJobSuccess += (Job a) =>
            {
                var result = ((GetPurchasedProductsJob)a).GetResult();
                foreach(var asset in result.assets)
                {
                    ownedAssets.Add(asset.guid);
                }
            };
            MainQueue.Instance.Push(req);
            return req;
        }

        static ItemBase[] FindAssetInScene(string guid)
        {
            List<ItemBase> unownedAssets = new List<ItemBase>();
            List<ItemBase> assetBases = new List<ItemBase>();
            assetBases.AddRange(GameObject.FindObjectsOfType<FigureItem>());
            assetBases.AddRange(GameObject.FindObjectsOfType<ClothItem>());
            assetBases.AddRange(GameObject.FindObjectsOfType<HairItem>());

            foreach (var assetBase in assetBases)
            {
                if (assetBase.BradazaGuid == guid)
                {
                    unownedAssets.Add(assetBase);
                }
            }

            return unownedAssets.ToArray();
            
        }
    }

    public class ValidatorJob : ApiJobWithResult<bool, ItemBase[]>
    {
        internal bool isOwned;
        internal ItemBase[] unownedAssets;

        /// <summary>
        /// This is null when the asset is owned, because unownedAssets is only assigned on the
        /// unowned path.
        /// </summary>
        public override ItemBase[] GetError()
        {
            return unownedAssets;
        }

        public override bool GetResult()
        {
            return isOwned;
        }
    }

}
