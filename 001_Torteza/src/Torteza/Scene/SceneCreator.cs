/*
 * Registry that maps scene names to factory delegates. AddCreator fills it, and SceneManager reads
 * it when a scene change is requested. Create runs the delegate on each call and gives null for an
 * unregistered name.
 */
using System;
using System.Collections.Generic;

namespace Torteza.Scene
{
	/// <summary>シーン生成クラス</summary>
    public static class SceneCreator
    {
        #region Members.
        private static Dictionary<string, Func<SceneObject>> CreatorList
            = new Dictionary<string, Func<SceneObject>>();
        #endregion

        #region Public methods.
        /// <summary>シーン生成クラスにデリゲートを登録する</summary>
        /// <param name = "name">シーン名</param>
        /// <param name = "creator">シーン生成デリゲート</param>
        public static void AddCreator(string name, Func<SceneObject> creator)
        {
            // The indexer replaces an existing registration for the same name instead of throwing.
            CreatorList[name] = creator;
        }
        
        /// <summary>存在する場合、テーブルから削除する</summary>
        public static void DeleteCreator(string name)
        {
            if(IsRegisterdCreator(name))
            {
                CreatorList.Remove(name);
            }
        }
        

        /// <summary>指定したキーが存在するかどうかを判定する</summary>
        /// <param name = "name">シーン名</param>
        public static bool IsRegisterdCreator(string name)
        {
            return CreatorList.ContainsKey(name);
        }

        /// <summary>
        /// シーンのインスタンスを生成する
        /// </summary>
        /// <param name = "name">シーン名</param>
        public static SceneObject Create(string name)
        {
            Func<SceneObject> creator;
            // A null name throws ArgumentNullException from the dictionary, which is why
            // SceneManager.Change rejects null before calling this.
            if (CreatorList.TryGetValue(name, out creator))
            {
                return creator();
            }
            return null;
        }
        #endregion
    }
}
