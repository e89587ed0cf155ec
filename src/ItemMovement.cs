/*
 * Enemy piece moved by ButtonController. MoveItem sets a target, and Update glides toward it at
 * moveSpeed. On arrival it calls CharacterMovement.resetpoint, which returns the turn to the
 * player. It also holds the enemy's hp and attack, which CollisionHandler reads and writes.
 */
using UnityEngine;
using TMPro;


//解决collision问题
public class ItemMovement : MonoBehaviour
{
    public float moveSpeed = 5f;
    private bool isMoving;
    private Vector3 targetPosition;
    public CharacterMovement CharactertoMove;

    public GameObject gameOverPanel; // 游戏结束面板

    public TextMeshProUGUI chara_hp_text;
    public TextMeshProUGUI chara_att_text;
    /// <summary>
    /// CollisionHandler reads these as the enemy's hp and attack.
    /// </summary>
    public int chara_hp = 4,chara_att=4;
    void Update()
    {
        if (isMoving)
        {
            // Working in Vector2 sets z to 0, so the z of 200 from ButtonController never applies,
            // and the distance check ignores z.
            transform.position = Vector2.MoveTowards(transform.position, targetPosition, moveSpeed * Time.deltaTime);

            // isMoving is cleared first, so resetpoint fires once per arrival.
            if (Vector2.Distance(transform.position, targetPosition) < 0.01f)
            {
                isMoving = false;
                CharactertoMove.resetpoint();
            }
        }
    }

    // 按钮控制物体移动的方法
    public void MoveItem(Vector3 destination)
    {
        // A call during a move only retargets, so resetpoint still runs once when the piece
        // arrives.
        targetPosition = destination;
        isMoving = true;
    }

    public void updatepoint(int hp, int att)
    {

        chara_hp = hp;
        chara_att = att;
        chara_hp_text.text = "血量: " + chara_hp.ToString();
        chara_att_text.text = "攻击: " + chara_att.ToString();
    }

    public int gethp()
    {

        return chara_hp;
    }
    public int getatt()
    {

        return chara_att;
    }
}
