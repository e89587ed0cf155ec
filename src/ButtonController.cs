/*
 * Button handlers for turn flow and restarting. MoveItemOnClick hands the turn to the enemy and
 * sends the ItemMovement target alternately to one of two fixed points. RestartGame reloads the
 * active scene.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.SceneManagement;
//控制怪物上下

public class ButtonController : MonoBehaviour
{
    public ItemMovement itemToMove; // 通过 Inspector 绑定的对象 A
    public CharacterMovement CharactertoMove;

    /// <summary>
    /// Starts equal to upward, so the first click sends the item to downward.
    /// </summary>
    public Vector3 destination = new Vector3(-7.5f, -1.20f, 200); // 第一个目标位置
    private Vector3 upward = new Vector3(-7.5f, -1.20f, 200); // 第二个目标位置

    private Vector3 downward = new Vector3(-1.60f, -2.70f, 200); // 第三个目标位置


    void Start()
    {

       

    }
    

    // 按钮的点击事件
    public void MoveItemOnClick()
    {
        // Locks player input first. ItemMovement calls resetpoint on arrival, which returns the
        // turn to the player.
        CharactertoMove.resetmove();
        // 根据当前目标位置设置新的目标位置
        if (destination == upward)
        {
            destination = downward;

        }
        else
        {
            destination = upward;

        }
        itemToMove.MoveItem(destination);
    }

    public void RestartGame()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
