/*
 * Resolves combat when this object collides with one tagged enemy. During the enemy turn the
 * enemy's attack is subtracted from the player's hp; otherwise the player's attack is subtracted
 * from the enemy's hp. Values are read from and written back through CharacterMovement and
 * ItemMovement. The game ends once the player's hp is zero or less.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollisionHandler : MonoBehaviour
{
    public GameObject gameOverPanel; // 游戏结束面板
    public CharacterMovement CharactertoMove;
    public ItemMovement ItemtoMove;

    private int chara_hp, chara_att, enemy_hp, enemy_att;
    private CharacterMovement.TurnState currentTurn;


    void OnCollisionEnter2D(Collision2D collision)
    {
        // The turn is read at the moment of contact, so it decides which side is hurt by this
        // collision.
        currentTurn = CharactertoMove.getturn();

        if (collision.gameObject.CompareTag("enemy"))
        {
            Debug.Log("Player collision detected");
            enemy_hp = ItemtoMove.gethp();
            enemy_att = ItemtoMove.getatt();

            chara_hp = CharactertoMove.gethp();
            chara_att = CharactertoMove.getatt();

           


            // For example, a player with 3 hp hit by enemy attack 4 drops to -1, which triggers
            // GameOver. On the player turn, enemy hp 4 minus player attack 1 gives 3.
            if (currentTurn == CharacterMovement.TurnState.EnemyTurn)
            {
                

                Debug.Log(chara_hp);
                chara_hp = chara_hp - enemy_att;
                Debug.Log(chara_hp);
                CharactertoMove.updatepoint(chara_hp, chara_att);
                if (chara_hp <= 0)
                {
                    GameOver();
                }

            }
            else {
               


                enemy_hp = enemy_hp - chara_att;
                ItemtoMove.updatepoint(enemy_hp, enemy_att);
            }
        }
    }

    void GameOver()
    {
        // Locks player clicks before the panel appears.
        CharactertoMove.resetmove();
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(true);
        }
    }
}
