/*
 * Steps through dialogue stored as comma-separated text. Start splits the TextAsset into lines,
 * reads the saved position from the PlayerPrefs key dialogIndex, and shows the matching row;
 * OnClickNext shows the next one. A row whose first cell is # and whose second cell equals
 * dialogIndex supplies the name, text and portrait key, and its sixth cell becomes the next index.
 * Portrait keys map to the first three entries of sprites.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class dialogManagerLevel : MonoBehaviour
{

    public TextAsset dialogDataFile;
    public SpriteRenderer image;
    public TMP_Text nameText;
    public TMP_Text dialogText;
    public int dialogIndex;
    public string[] dialogRows;
    public Button nextButton;

    STARTGAME game = new STARTGAME();
    public List<Sprite> sprites = new List<Sprite>();
    // 动态角色立绘系统
    private Dictionary<string, Sprite> imagedic = new Dictionary<string, Sprite>();

    // 存档路径
    private string saveFilePath;

    /// <summary>
    /// Needs at least three sprites assigned, or the indexing throws.
    /// </summary>
    void Awake()
    {
        //初始化立绘库

        imagedic["飘梦凌羽"] = sprites[0];
        imagedic["空城樱舞"] = sprites[1];
        imagedic["???"] = sprites[2];



        // 初始化存档路径
        saveFilePath = Application.dataPath + "/savegame.json";
    }

    public void Updateimg(string _name)//更新立绘
    {
        // A name missing from imagedic throws KeyNotFoundException.
        image.sprite = imagedic[_name];
    }

    // Start is called before the first frame update
    void Start()
    {
        ReadText(dialogDataFile);
        // GetInt returns 0 when the key is absent, so a first run starts at row 0.
        dialogIndex = PlayerPrefs.GetInt("dialogIndex");//获得当前对话进度
        ShowDialogRow();

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ReadText(TextAsset _text)
    {
        // CRLF files leave a trailing '\r' on each line, which ends up in the last cell.
        dialogRows = _text.text.Split('\n');
    }

    public void ShowDialogRow()
    {
        foreach (string row in dialogRows)
        {
            string[] cells = row.Split(',');
            // Cell 1 is parsed only for # rows. Example: the row "#,3,A,_,Hello,4,Name" at index 3
            // shows Name and Hello with portrait A, then sets the index to 4.
            if (cells[0] == "#" && int.Parse(cells[1]) == dialogIndex)
            {

                UpdateText(cells[6], cells[4]);
                Updateimg(cells[2]);
                // If no row matches, nothing changes, so clicking next past the last row does
                // nothing.
                dialogIndex = int.Parse(cells[5]);
                break;
            }
        }
    }
    public void UpdateText(string _name, string _text)
    {

        nameText.text = _name;
        dialogText.text = _text;
    }


    public void OnClickNext()
    {
       
            ShowDialogRow();
    }
}
