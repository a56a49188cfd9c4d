using UnityEngine;

/** ホーム画面の広告サブクラス */
public class BootCampAdvSystem : HomeAdvSystem {
}
