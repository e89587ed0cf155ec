/*
 * Keeps one health bar pinned above the HealthManager passed to Show. It refreshes the slider and
 * text each frame until Hide runs or the target's health reaches zero. Hiding deactivates the
 * object, which also stops LateUpdate.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

// 敌人血条UI控制器
// 用于显示敌人的血量状态，并跟随敌人在世界空间中的位置进行屏幕定位
public class EnemyHealthUI : MonoBehaviour
{
    public Slider healthBar; // 血条滑块
    public TextMeshProUGUI healthText; // 血量文本
    private HealthManager currentTarget; // 当前跟踪的敌人健康管理器
    private Camera mainCamera; // 主摄像机引用

    // 初始化UI组件
    void Start()
    {
        mainCamera = Camera.main;
        Hide(); // 初始隐藏血条
    }

    // 后置更新，用于调整血条位置
    void LateUpdate()
    {
        if (currentTarget != null)
        {
            UpdateUI(); // 更新血量显示
            // 将敌人世界坐标转换为屏幕坐标，并向上偏移2个单位
            Vector3 screenPos = mainCamera.WorldToScreenPoint(currentTarget.transform.position + Vector3.up * 2f);
            transform.position = screenPos; // 定位血条
            // 如果敌人死亡，隐藏血条
            if (currentTarget.currentHealth <= 0)
            {
                Hide();
            }
        }
    }

    // 显示并绑定目标敌人
    public void Show(HealthManager target)
    {
        currentTarget = target;
        gameObject.SetActive(true); // 激活血条UI
    }

    // 隐藏血条
    public void Hide()
    {
        currentTarget = null; // 清空目标
        gameObject.SetActive(false); // 禁用血条GameObject
    }

    // 更新血量显示
    public void UpdateUI()
    {
        if (currentTarget != null)
        {
            healthBar.maxValue = currentTarget.GetMaxHealth(); // 设置血条最大值
            healthBar.value = currentTarget.currentHealth; // 设置当前血量值
            // 更新文本显示，格式为"当前/最大"
            healthText.text = $"{currentTarget.currentHealth}/{currentTarget.GetMaxHealth()}";
        }
    }
}
