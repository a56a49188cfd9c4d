/*
 * Describes a character's sex, job, outfit, equipment and stats, and turns sex and job into parts
 * of an asset bundle name. Static tables built once map each sex to a suffix letter and each job
 * except None to a number from 1 to 7. Load builds the bundle name from these and the cloth id and
 * returns a CharObject made from an already found bundle or from one taken from cache or download.
 */
using System.Collections.Generic;

namespace Torteza.ea
{
    public class CharInfo
    {
        public enum Sexs
        {
            None = 0,
            Male,
            Female,
        }

        public  enum Jobs
         {
            None = 0,
            Fighter,
            Thief,
            Cleric,
            Wizard,
            Musketeer,
            Spearman,
            MagicNight,
        }

         private static Dictionary<Sexs, string> sexStr;
         private static Dictionary<Jobs, int> JobIdx;

         public Sexs Sex;
         public Jobs Job;
         public int clothId;
         public int colorId;
         public WeaponInfo Weapon;
         public WeaponInfo shield;
         public AbilityInfo Ability;
         public int HP;
         public int MaxHP;
         public float HpPercent;

         public int FaceId;
         public int UserId;

         public string Name
         {
             get;
             set;
         }

        public CharInfo()
        {
            Sex = Sexs.Male;
            Job = Jobs.Fighter;
            clothId = 1;
            colorId = 0;
            Weapon = new WeaponInfo();
            shield = new WeaponInfo();
            Ability = new AbilityInfo();

            Name = string.Empty;

            FaceId = 0;
            UserId = 0;
        }


        static CharInfo()
        {
            Dictionary<Sexs, string> _sexStr = new Dictionary<Sexs, string>();
            {
                _sexStr.Add(Sexs.None, string.Empty);
                _sexStr.Add(Sexs.Male, "m");
                _sexStr.Add(Sexs.Female, "f");
            }
            sexStr = _sexStr;


            Dictionary<Jobs, int> _JobIdx = new Dictionary<Jobs, int>();
            {
                _JobIdx.Add(Jobs.Fighter, 1);
                _JobIdx.Add(Jobs.Thief, 2);
                _JobIdx.Add(Jobs.Cleric, 3);
                _JobIdx.Add(Jobs.Wizard, 4);
                _JobIdx.Add(Jobs.Musketeer, 5);
                _JobIdx.Add(Jobs.Spearman, 6);
                _JobIdx.Add(Jobs.MagicNight, 7);
            }
            JobIdx = _JobIdx;
        }

        public static string GetSexString(Sexs sex)
        {
            // Throws KeyNotFoundException for a value outside the three defined sexes.
            return sexStr[sex];
        }

        public static int JobToNo(Jobs job)
        {
            int val;
            if (JobIdx.TryGetValue(job, out val))
            {
                return val;
            }
            // Jobs.None has no entry, so it maps to -1.
            return -1;
        }

        public static Jobs NoToJob(int no)
        {
            // Linear search over the seven entries; any number other than 1 to 7 gives Jobs.None.
            foreach (KeyValuePair<Jobs, int> pair in JobIdx)
            {
                if (pair.Value == no)
                {
                    return pair.Key;
                }
            }

            return Jobs.None;
        }



        public CharObject Load()
        {
            string bundleName = string.Empty;
            UnityEngine.AssetBundle bundle;

            // NOTE:アセットの存在確認
            bundleName = string.Format("{0}chr/job/{1}_{2}{3}", bundleName, JobToNo(this.Job).ToString("00"), clothId.ToString("0000"), sexStr[this.Sex]);
            bundle = Torteza.Resource.ResourceManager.FindAssetBundle(bundleName);

            // A UnityEngine.Object converts to false when null or destroyed, so a missing bundle
            // falls to the cache-or-download path.
            if (bundle)
            {
                CharObject chr = new CharObject();
                chr.SetData(bundle);
                Torteza.Resource.ResourceManager.UseAssetBundle(bundleName, bundle);
                // Info holds this same instance, not a copy, so later changes to this CharInfo
                // show through the returned object.
                chr.Info = this;
                return chr;
            }
            else
            {
                return new CharObject(Torteza.Resource.ResourceManager.LoadAssetCacheOrDownload(bundleName)) { Info = this };
            }
        }
    }
}
