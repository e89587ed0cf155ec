/*
 * Carries out item use: UseItem sends an item name to placing a climbable prop under the player,
 * setting a gem into a slot, adding an ingredient to one of two recipes, detonating an explosive,
 * or moving a controlled object. Trigger enter and exit events keep flags saying whether this
 * object is beside a light, the synthesis zone or the blastable door. Gem placement and synthesis
 * do nothing outside their zone, and the explosive only affects the door inside its zone. Touching
 * a Chair-tagged trigger starts a coroutine that lifts this object after half a second; leaving or
 * destroying the chair cancels it through CancelClimbAndReset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ItemUsageManager: MonoBehaviour
{
  
    /// <summary>
    /// Starts far in the past so the debounce check never blocks the first chair contact.
    /// </summary>
    private float lastClimbStartTime = -999f;
    /// <summary>
    /// With the default 0.15, a contact 0.1 s after the last accepted one is ignored.
    /// </summary>
    [SerializeField] private float climbDebounce = 0.15f; 
    private exploreManager exploreManager;

    /// <summary>
    /// Each gem can be placed only once; when both flags are true, BlackMask is hidden.
    /// </summary>
    private bool blueGemPlaced = false;
    private bool greenGemPlaced = false;
    private bool isNearLight = false;

    private GameObject blueSlot;
    private GameObject greenSlot;

    private enum SynthesisType
    {
        None,
        Hypnotic,
        Explosive
    }

    /// <summary>
    /// currentSynthesis picks the recipe and synthesisStep counts accepted ingredients; both reset
    /// to None and 0 on completion or failure.
    /// </summary>
    private SynthesisType currentSynthesis = SynthesisType.None;
    private int synthesisStep = 0;
    private bool isNearSynthesisZone = false;
    public GameObject hypnoticItem;
    public GameObject explosiveItem;
    public SpriteRenderer liquid;
    public TextMeshProUGUI fullText;
    private bool isStandingOnChair = false;
    private bool isNearExplosiveZone = false;
    public GameObject crackVisual;

	// ❌ 禁止空中使用（精确匹配物品名）
	public static HashSet<string> cannotUseInAir = new HashSet<string>
	{
    	"矮脚凳",
    	"小梯子",
    	"小板凳"
	};

    public GameObject objectToMove; // 要移动的物体






    void Start()
    {
        exploreManager = FindObjectOfType<exploreManager>();

        if (crackVisual != null) crackVisual.SetActive(false);
        if (explosiveItem != null) explosiveItem.SetActive(false);
        if (hypnoticItem != null) hypnoticItem.SetActive(false);
        // hiddendoor stays hidden until MoveAndRotateObject shows it.
        if (hiddendoor != null) hiddendoor.SetActive(false);

        // Slots are looked up before being hidden, because GameObject.Find only returns active
        // objects.
        blueSlot = GameObject.Find("蓝宝石Slot");
        if (blueSlot != null) blueSlot.SetActive(false);

        greenSlot = GameObject.Find("绿宝石Slot");
        if (greenSlot != null) greenSlot.SetActive(false);
    }





    /// <summary>
    /// Names not listed are ignored; the seven ingredient names all go to AttemptSynthesis, which
    /// decides whether the name fits the current step.
    /// </summary>
    public void UseItem(string itemName, GameObject player)
    {
        switch (itemName)
        {
            case "矮脚凳":
                UseChair(player);
                break;
            case "小梯子":
                Useladder(player);
                break;
            case "小板凳":
                UseChair1(player);
                break;
            case "蓝宝石":
                PlaceGem("蓝宝石");
                break;
            case "绿宝石":
                PlaceGem("绿宝石");
                break;
            case "其他未定":
                UseStool(player);
                break;
            case "银杏标本":
            case "氯仿":
            case "乙醚":
            case "苯酚":
            case "硝基甲烷":
            case "酒精":
            case "神秘古画":
                AttemptSynthesis(itemName);
                break;
            case "炸药":
                UseExplosive();
                break;
            case "控制按钮":
                MoveAndRotateObject();
                break;

        }
    }


    /// <summary>
    /// Props spawn 0.7 units above the player, and PlaceObjectBelowPlayer replaces any earlier copy
    /// of the same prop.
    /// </summary>
    private static void UseChair(GameObject player)
    {
        Vector3 spawnPos = player.transform.position + new Vector3(0f, 0.7f, 0f);
        PlaceObjectBelowPlayer("矮脚凳", spawnPos);
    }
    private static void UseChair1(GameObject player)
    {
        Vector3 spawnPos = player.transform.position + new Vector3(0f, 0.7f, 0f);
        PlaceObjectBelowPlayer("小板凳", spawnPos);
    }
    private static void Useladder(GameObject player)
    {
        Vector3 spawnPos = player.transform.position + new Vector3(0f, 0.7f, 0f);
        PlaceObjectBelowPlayer("小梯子", spawnPos);
    }
    /// <summary>
    /// Lifts the player 0.5 units first, then puts the stool at the player's old position, directly
    /// beneath.
    /// </summary>
    private static void UseStool(GameObject player)
    {
        Vector3 spawnPos = player.transform.position + new Vector3(0f, 0.5f, 0f);
        player.transform.position = spawnPos;

        Vector3 stoolPos = spawnPos - new Vector3(0f, 0.5f, 0f);
        PlaceObjectBelowPlayer("StoolPrefab", stoolPos);
    }




    /// <summary>
    /// Earlier copies are destroyed before the background and prefab checks, so if either is
    /// missing the old prop is gone and nothing replaces it; GameObject.Find removes one match per
    /// name.
    /// </summary>
    private static void PlaceObjectBelowPlayer(
    string prefabName,
    Vector3 position,
    int fixedOrder = 8,
    string fixedLayer = "Default")
    {
        // 1) 销毁已存在的物体（原名和克隆名）
        var existingObj1 = GameObject.Find(prefabName);
        if (existingObj1 != null) Object.Destroy(existingObj1);

        var existingObj2 = GameObject.Find(prefabName + "(Clone)");
        if (existingObj2 != null) Object.Destroy(existingObj2);

        // 2) 找背景
        var background = GameObject.Find("background");
        if (background == null)
        {
            return;
        }

        // 3) 加载 Prefab
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            return;
        }

        // 4) 实例化并设置位置
        GameObject inst = Object.Instantiate(prefab, position, Quaternion.identity);

        // 5) 赋为背景子物体
        inst.transform.SetParent(background.transform, worldPositionStays: true);

        // 6) 强制把所有子 SpriteRenderer 的 SortingLayer 和 Order 都改成固定值
        foreach (var sr in inst.GetComponentsInChildren<SpriteRenderer>(true))
        {
            // Every renderer, inactive ones included, is forced to one layer and order, 8 on
            // Default unless given, so the prop draws at a fixed depth whatever the prefab's own
            // settings.
            sr.sortingLayerName = fixedLayer;
            sr.sortingOrder = fixedOrder;
        }
    }




    


/// <summary>
/// Each call raises objectToMove 1.5 units and turns it 30 degrees about Z, so three calls add 4.5
/// units and 90 degrees; hiddendoor is shown even when objectToMove is unset.
/// </summary>
public void MoveAndRotateObject()
 {
       if (objectToMove != null)
        {
             // 向上移动
             objectToMove.transform.position += new Vector3(0f, 1.5f, 0f);

        // 旋转30度
        objectToMove.transform.Rotate(0f, 0f, 30f);
       }
           if (hiddendoor != null) hiddendoor.SetActive(true);
}

/// <summary>
/// Destroys every object named prefabName or its clone name; if one of them was tagged Chair, the
/// climb is cancelled, and a player whose lift had already finished is first dropped one unit.
/// </summary>
public void DestoryItem(string prefabName)
{
    bool destroyedChair = false;

    // 先销毁匹配到的物体
    foreach (var obj in FindObjectsOfType<GameObject>())
    {
        if (obj.name == prefabName || obj.name == prefabName + "(Clone)")
        {
            if (obj.CompareTag("Chair")) destroyedChair = true;   // ← 记录
            Destroy(obj);
        }
    }

    // ← 放在循环外面做收尾
    // climbCo is still set while the lift is pending, so a chair taken before the lift drops nothing.
    if (destroyedChair && isStandingOnChair && climbCo == null)
    {
        ForceDropFromChair();     
        isStandingOnChair = false;
    }

    if (destroyedChair)
    {
        CancelClimbAndReset();
    }
}






    /// <summary>
    /// Casts 2 units down from this object; with no hit it moves down 1 unit and turns root motion
    /// off.
    /// </summary>
    private void LowerPlayerIfFloating()
    {
        RaycastHit2D ground = Physics2D.Raycast(transform.position, Vector2.down, 2f);

        if (ground.collider == null)
        {
            transform.position += new Vector3(0f, -1.0f, 0f); // 小幅下移

            // 清除动画器根运动
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.applyRootMotion = false;
            }
        }
    }


    private void PlaceGem(string gemName)
    {
        // Gems are accepted only while the lighting trigger has set isNearLight.
        if (!isNearLight) return;

        if (gemName == "蓝宝石" && !blueGemPlaced)
        {
            if (blueSlot != null)
            {
                blueSlot.SetActive(true);
                blueGemPlaced = true;
            }
        }
        else if (gemName == "绿宝石" && !greenGemPlaced)
        {
            if (greenSlot != null)
            {
                greenSlot.SetActive(true);
                greenGemPlaced = true;
            }
        }

        // Checked on every call, so the mask hides as soon as the second gem lands, in either
        // order.
        if (blueGemPlaced && greenGemPlaced)
        {
            GameObject blackMask = GameObject.Find("BlackMask");
            if (blackMask != null)
            {
                blackMask.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Non-null means the climb animation has started but the lift has not yet happened.
    /// </summary>
    private Coroutine climbCo;

    /// <summary>
    /// After 0.5 s the player is lifted 1 unit and set back to idle, unless CancelClimbAndReset has
    /// already cleared isStandingOnChair.
    /// </summary>
    private IEnumerator WaitAndElevate(Animator animator)
    {
        yield return new WaitForSeconds(0.5f);

        if (!isStandingOnChair)   // 如果中途被强制取消了
        {
            climbCo = null;
            yield break;
        }

        animator.applyRootMotion = true;
        transform.position += new Vector3(0f, 1f, 0f);
        animator.Play("idle", 0, 0f);

        if (exploreManager != null)
            exploreManager.isExternalAnimationPlaying = false;

        climbCo = null;              // 清空句柄
    }




    //合成药品


    private void AttemptSynthesis(string itemName)
    {
        // Outside the zone, ingredients are ignored and the state is left untouched. The hypnotic
        // recipe takes three ingredients in the order checked below and finishes at step 3; the
        // explosive recipe takes four and finishes at step 4. Any other name at any step fails and
        // resets the recipe.
        if (!isNearSynthesisZone) return;

        if (currentSynthesis == SynthesisType.None)
        {
            if (itemName == "银杏标本")
            {
                currentSynthesis = SynthesisType.Hypnotic;
                synthesisStep = 1;
                UpdateLiquidColor();
                fullText.gameObject.SetActive(true);
                fullText.text = Localization.T("synth.start.hyp");
            }
            else if (itemName == "苯酚")
            {
                currentSynthesis = SynthesisType.Explosive;
                synthesisStep = 1;
                UpdateLiquidColor();
                fullText.gameObject.SetActive(true);
                fullText.text = Localization.T("synth.start.exp");
            }
            else
            {
                FailSynthesis();
            }
        }
        else if (currentSynthesis == SynthesisType.Hypnotic)
        {
            // The step counts the ingredients already added, so the second ingredient is valid
            // only at step 1 and the third only at step 2.
            if ((synthesisStep == 1 && itemName == "氯仿") || (synthesisStep == 2 && itemName == "乙醚"))
            {
                synthesisStep++;
                UpdateLiquidColor();
                fullText.gameObject.SetActive(true);
                fullText.text = string.Format(Localization.T("synth.step.hyp"),
                    synthesisStep, Localization.T(itemName));

                if (synthesisStep == 3)
                {
                    CompleteSynthesis(SynthesisType.Hypnotic);
                }
            }
            else
            {
                FailSynthesis();
            }
        }
        else if (currentSynthesis == SynthesisType.Explosive)
        {
            if ((synthesisStep == 1 && itemName == "硝基甲烷") ||
                (synthesisStep == 2 && itemName == "酒精") ||
                (synthesisStep == 3 && itemName == "神秘古画"))
            {
                synthesisStep++;
                UpdateLiquidColor();
                fullText.gameObject.SetActive(true);
                fullText.text = string.Format(Localization.T("synth.step.exp"),
                    synthesisStep, Localization.T(itemName));

                if (synthesisStep == 4)
                {
                    CompleteSynthesis(SynthesisType.Explosive);
                }
            }
            else
            {
                FailSynthesis();
            }
        }

    }






    /// <summary>
    /// Progress is the step divided by the recipe length. For the hypnotic recipe at step 2, 2/3
    /// blends white toward (1, 0.84, 0), giving about (1, 0.89, 0.33). For the explosive recipe at
    /// step 2, 0.5 gives mid grey.
    /// </summary>
    private void UpdateLiquidColor()
    {
        float progress = 0f;

        if (currentSynthesis == SynthesisType.Hypnotic)
        {
            progress = Mathf.Clamp01(synthesisStep / 3f);
        }
        else if (currentSynthesis == SynthesisType.Explosive)
        {
            progress = Mathf.Clamp01(synthesisStep / 4f);
        }

        if (currentSynthesis == SynthesisType.Hypnotic)
        {
            // 从白色过渡到黄色
            liquid.color = Color.Lerp(Color.white, new Color(1f, 0.84f, 0f), progress);
        }
        else if (currentSynthesis == SynthesisType.Explosive)
        {
            // 从白色过渡到黑色
            liquid.color = Color.Lerp(Color.white, Color.black, progress);
        }
    }

    /// <summary>
    /// An unassigned result object gets the already text instead of being activated; either way the
    /// reset lets a new recipe start.
    /// </summary>
    private void CompleteSynthesis(SynthesisType type)
    {
        fullText.gameObject.SetActive(true);

        if (type == SynthesisType.Hypnotic)
        {

            if (hypnoticItem != null)
            {
                fullText.text = Localization.T("synth.complete.hyp");
                hypnoticItem.SetActive(true);
            }
            else
            {
                fullText.text = Localization.T("synth.already.hyp");
            }
        }
        else if (type == SynthesisType.Explosive)
        {

            if (explosiveItem != null)
            {
                fullText.text = Localization.T("synth.complete.exp");
                explosiveItem.SetActive(true);
            }
            else
            {
                fullText.text = Localization.T("synth.already.exp");
            }
        }

        currentSynthesis = SynthesisType.None;
        synthesisStep = 0;
    }

    /// <summary>
    /// Shows the failure text and applies 10 damage if this object has a HealthManager.
    /// </summary>
    private void FailSynthesis()
    {

        fullText.gameObject.SetActive(true);
        fullText.text = Localization.T("synth.fail");

        HealthManager health = GetComponent<HealthManager>();
        if (health != null)
        {
            health.TakeDamage(10);
        }

        currentSynthesis = SynthesisType.None;
        synthesisStep = 0;
    }

    private void UseExplosive()
    {

        HealthManager health = GetComponent<HealthManager>();
        if (health != null)
        {
            // This damage applies every time, inside or outside the door zone.
            health.TakeDamage(60);
        }

        if (isNearExplosiveZone)
        {
            GameObject door = GameObject.FindGameObjectWithTag("psdoor");
            if (door != null)
            {
                // After retagging, a later explosion finds no psdoor and shows the no-target text.
                door.tag = "eventdoor";
                fullText.text = Localization.T("explosion.door");
                if (crackVisual != null)
                {
                    crackVisual.SetActive(true);
                }
            }
            else
            {
                fullText.text = Localization.T("explosion.notarget");
            }
        }
        else
        {
            fullText.text = Localization.T("explosion.self");
        }
    }


    public GameObject hiddendoor;
    /// <summary>
    /// Chair contact starts a climb; the other tags only set the zone flags read by PlaceGem,
    /// AttemptSynthesis and UseExplosive.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // 碰到椅子 → 爬上去
        if (collision.gameObject.CompareTag("Chair"))
        {
            // 防抖：如果刚刚还在爬，就忽略
            if (isStandingOnChair) return;
            if (Time.time - lastClimbStartTime < climbDebounce) return;
            lastClimbStartTime = Time.time;

            isStandingOnChair = true;          // 标记这次“爬上去”是有效的
            Animator animator = GetComponent<Animator>();
            if (exploreManager != null)
                exploreManager.isExternalAnimationPlaying = true;

            // Without an Animator, the player is marked as standing but no lift runs, and
            // isExternalAnimationPlaying stays true until the chair is left.
            if (animator != null)
            {
                animator.Play("Climbing", 0, 0f);

                if (climbCo != null) StopCoroutine(climbCo);   // 防止重复启动
                climbCo = StartCoroutine(WaitAndElevate(animator));
            }
        }
        else if (collision.gameObject.CompareTag("lighting"))
        {
            isNearLight = true;
        }
        else if (collision.gameObject.CompareTag("synthesis"))
        {
            isNearSynthesisZone = true;
        }
        else if (collision.gameObject.CompareTag("psdoor"))
        {
            isNearExplosiveZone = true;
        }
    }


    void OnTriggerExit2D(Collider2D collision)
    {
        // 检测各区域的离开事件

        //  离开椅子，取消攀爬
        if (collision.gameObject.CompareTag("Chair"))
        {
            CancelClimbAndReset();
        }
        else if (collision.gameObject.CompareTag("lighting"))
        {
            isNearLight = false;
        }
        else if (collision.gameObject.CompareTag("synthesis"))
        {
            isNearSynthesisZone = false;
        }
        // UseExplosive retags the blown door to eventdoor, so leaving it must clear the zone too.
        else if (collision.gameObject.CompareTag("psdoor") || collision.gameObject.CompareTag("eventdoor"))
        {
            isNearExplosiveZone = false;
        }
    }

    /// <summary>
    /// Undoes the 1-unit lift from WaitAndElevate when the chair disappears under an already lifted
    /// player.
    /// </summary>
    private void ForceDropFromChair()
    {
        // ① 脱离根运动
        var anim = GetComponent<Animator>();
        if (anim != null) anim.applyRootMotion = false;

        // ② 立即下落 1 单位
        transform.position += Vector3.down * 1f;
    }
    /// <summary>
    /// Stops any pending lift, clears the standing flag, snaps the Animator to idle within this
    /// frame and clears isExternalAnimationPlaying.
    /// </summary>
    private void CancelClimbAndReset()
    {
        if (climbCo != null)
        {
            StopCoroutine(climbCo);   // 终止协程
            climbCo = null;
        }

        isStandingOnChair = false;

        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.applyRootMotion = false;
            animator.Play("idle", 0, 0f);
            animator.Update(0f);            // 立刻刷新一帧
        }

        if (exploreManager != null)
            exploreManager.isExternalAnimationPlaying = false;
    }

}
