/*
 * Player side of a turn-based board. On the player's turn, a left click on a ClickableArea tile
 * that passes CheckLineOfSight sets a target just above that tile, and Update glides there. Each
 * arrival spends one xpoint and banks one into xpoint_next. resetmove locks input and marks the
 * enemy turn; resetpoint adds the banked points, unlocks input, advances the round and marks the
 * player turn. The hp and attack values are read and written by CollisionHandler.
 */
using UnityEngine;
using TMPro;



//解决collision问题
public class CharacterMovement : MonoBehaviour
{
    public TextMeshProUGUI chara_hp_text;
    public TextMeshProUGUI chara_att_text;

    public GameObject gameOverPanel; // 游戏结束面板
    public TextMeshProUGUI xpoint_text; // 显示点数的文本

    public TextMeshProUGUI round; // 回合

    public float moveSpeed = 5f;
    /// <summary>
    /// xpoint_next is never cleared. For example, two moves from 2/2 leave 0/4, resetpoint makes
    /// xpoint 4, and xpoint_next stays at 4 and keeps growing.
    /// </summary>
    public int xpoint = 2, xpoint_next = 2, roundn = 1, chara_hp = 3, chara_att = 1;
    private Vector2 targetPosition;
    private bool isMoving;
    private bool canMoving = true;
    public enum TurnState { PlayerTurn, EnemyTurn };


    /// <summary>
    /// Holds the enum's first value, PlayerTurn, until resetmove runs.
    /// </summary>
    private TurnState currentTurn;

    public LayerMask obstacleLayer; // 障碍物层
    /// <summary>
    /// Returns true only when the ray toward end strikes a collider on obstacleLayer within its
    /// length and the points are under 7 units apart. A path with nothing on that layer returns
    /// false, as does any distance of 7 or more.
    /// </summary>
    public bool CheckLineOfSight(Vector2 start, Vector2 end)
    {
        Vector2 direction = end - start;
        RaycastHit2D hit = Physics2D.Raycast(start, direction, direction.magnitude, obstacleLayer);
        Debug.Log(direction.magnitude);

        if (hit.collider != null && direction.magnitude < 7f)
        {
            return true;
        }

        return false;
    }

    void Update()
    {
        if (canMoving && Input.GetMouseButtonDown(0))
        {
            // A zero-direction raycast works as a point test at the cursor's world position.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

            // A click during a move replaces the target, yet only one point is spent when the
            // piece arrives.
            if (xpoint>0 && hit.collider != null && hit.collider.GetComponent<ClickableArea>() != null)
            {
                ClickableArea clickedArea = hit.collider.GetComponent<ClickableArea>();

                // 定义偏移量
                Vector3 offset = new Vector3(0.3f, 1.3f, 0f);

                // The target sits offset from the tile, but the check below uses the tile's own
                // position. A tile out of sight leaves a move in progress on its target.
                if (CheckLineOfSight(transform.position, clickedArea.transform.position))
                {
                    targetPosition = clickedArea.transform.position + offset;
                    isMoving = true;
                }
            }
        }

        if (isMoving)
        {
            transform.position = Vector2.MoveTowards(transform.position, targetPosition, moveSpeed * Time.deltaTime);

            // The piece is not snapped to the target, so it stops up to 0.1 units short.
            if (Vector2.Distance(transform.position, targetPosition) < 0.1f)
            {
                isMoving = false;
                xpoint--;
                xpoint_next++;
            }
        }

        xpoint_text.text = "星点: " + xpoint.ToString(); // 更新显示点数
    }

    public void resetmove()

    {
        // Blocks new clicks only. A move already under way still finishes and spends its point.
        canMoving = false;
        round.color = new Color(1, 0, 0);
        round.text = "敌方回合" + roundn.ToString();
        currentTurn = TurnState.EnemyTurn;

    }

    public void resetpoint()

    {
        // For example, 0 points left plus 4 banked gives 4 for the new turn.
        xpoint = xpoint_next + xpoint;
        canMoving = true;
        roundn++;
        round.color = new Color(1, 1, 1);
        round.text = "我方回合" + roundn.ToString();
        currentTurn = TurnState.PlayerTurn;
    }

    /// <summary>
    /// Values are stored as given, with no clamp, so a negative hp shows on the label.
    /// </summary>
    public void updatepoint(int hp,int att)
    {
       
        chara_hp = hp;
        chara_att = att;
        chara_hp_text.text = "血量" + chara_hp.ToString();
        chara_att_text.text = "攻击" + chara_att.ToString();
        
    }

    public int gethp()
    {
        
        return chara_hp;
    }
    public int getatt()
    {

        return chara_att;
    }

    public TurnState getturn()
    {

        return currentTurn;
    }
}
