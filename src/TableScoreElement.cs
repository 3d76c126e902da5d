/// <summary>
/// Added more scores to Players from In-Game's GUI Score pressing tab.
/// </summary>
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using GarlaTo.GameRule;

/// <summary>
/// Builds and fills a four-column score table (name, score, defeated, ping) for one team. Update
/// rebuilds the rows when the member count changes and starts UpdateCoroutine while the Score
/// button is held; the coroutine then writes the rows one at a time.
/// </summary>
public class TableScoreElement : MonoBehaviour
{
    public GameObject _LabelPrefab;
    public GUIComponent guiComponents;

    // TeamNumber 0: All Players
    public TeamData ObservedTeamData
    {
        get
        {
            return this.teamData;
        }
        set
        {
            // Assigning a team clears every column and the rows, so Update builds new ones for the
            // new team's members.
            this.teamData = value;
            foreach (Transform item in this.guiComponents.PanelColumnContent)
            {
                Utils.DeleteAllChild(item);
            }
            TableItems.Clear();
        }
    }
    private TeamData teamData;
    private bool hasObsevedPlayer;

    private List<TableItem> TableItems = new List<TableItem>();

    // Use this for initialization
    private void Start()
    {

    }

    /// <summary>
    /// Row i gets the i-th member in CompareScore order; if the team has fewer members than rows,
    /// allMember[i] throws, the exception is logged and that row keeps its previous text.
    /// </summary>
    IEnumerator UpdateCoroutine()
    {
        if (teamData)
        {
            TableItem[] tableItems = TableItems.ToArray();
            List<NetPlayerViewer> allMember = new List<NetPlayerViewer>(NetPlayerViewer.GetViewers(item => item.Team == teamData.TeamNumber));
            allMember.Sort(NetPlayerViewer.CompareScore);
            for (int i = 0; i < tableItems.Length; i++)
            {
                try
                {
                    NetPlayerViewer playerViewer = allMember[i];
                    // AI members show "[AI]" in place of a player name.
                    string playerName = "[AI]";
                    if (!playerViewer.isAI)
                    {
                        playerName = playerViewer.PlayerName;
                    }

                    tableItems[i].TextName.fontStyle = FontStyle.Normal;
                    if (playerViewer.PlayerMainClass)
                    {
                        tableItems[i].TextName.text = playerName + " - " + playerViewer.PlayerMainClass.name;
                    }
                    else
                    {
                        tableItems[i].TextName.text = playerName;
                    }
                    tableItems[i].TextScore.text = playerViewer.playerRecord.getTakeDown() + "";
                    tableItems[i].TextDefeated.text = playerViewer.playerRecord.getDefeated() + "";
                    tableItems[i].TextPing.text = playerViewer.LastPingToServer + "";

                    CameraObserve camObserve = CameraObserve.Instance;
                    // The player the camera observes is tinted lime in all four cells.
                    if (camObserve && camObserve.observed == playerViewer.PlayerMainGameObject)
                    {
                        tableItems[i].TextName.text = Utils.RichTextColorWrapper(tableItems[i].TextName.text, "lime");
                        tableItems[i].TextScore.text = Utils.RichTextColorWrapper(tableItems[i].TextScore.text, "lime");
                        tableItems[i].TextDefeated.text = Utils.RichTextColorWrapper(tableItems[i].TextDefeated.text, "lime");
                        tableItems[i].TextPing.text = Utils.RichTextColorWrapper(tableItems[i].TextPing.text, "lime");
                    }
                    // A member whose class is fully wet gets a bold gray italic name, wrapped
                    // around any lime tint already applied.
                    if (playerViewer.PlayerMainClass && playerViewer.PlayerMainClass.getWet01() >= 1)
                    {
                        tableItems[i].TextName.text = Utils.RichTextColorWrapper(Utils.StringConCat("<b>", tableItems[i].TextName.text, "</b>"), Color.gray);
                        tableItems[i].TextName.fontStyle = FontStyle.Italic;
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.ToString(), this);
                }
                // Yield if it's not the first update
                if (!noYield)
                {
                    if (tableItems.Length > 0)
                    {
                        // Except on the first pass after a rebuild, rows are spread over about one
                        // second: with 4 rows and a 0.016 s frame, each wait is 0.25 - 0.016 =
                        // 0.234 s, and Clamp01 keeps it between 0 and 1 s.
                        yield return new WaitForSeconds(Mathf.Clamp01((1f / tableItems.Length) - Time.deltaTime));
                    }
                    else
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }
        // Clearing noYield makes later passes paced again; setting updated lets Update start the
        // next pass.
        noYield = false;
        updated = true;
    }

    // Update is called once per frame
    private void Update()
    {
        hasObsevedPlayer = false;
        if (CameraObserve.Instance && CameraObserve.Instance.ObservedClass)
        {
            // When the camera's observed character is on this team, the header below is drawn bold
            // and lime.
            hasObsevedPlayer = CameraObserve.Instance.ObservedClass.IsSameTeam(teamData.TeamNumber);
        }
        // Auto update the team score
        if (teamData != null)
        {
            // Team numbers above zero show the number and team score; zero shows the all-players
            // label.
            if (teamData.TeamNumber > 0)
            {
                if (!hasObsevedPlayer)
                {
                    guiComponents.TextTeam.text = Utils.StringConCat("Team: ", teamData.TeamNumber, "\tScore: ", teamData.teamScore);
                }
                else
                {
                    guiComponents.TextTeam.text = Utils.RichTextColorWrapper(Utils.StringConCat("<b>Team: ", teamData.TeamNumber, "\tScore: ", teamData.teamScore, "</b>"), "lime");
                }
            }
            else
            {
                guiComponents.TextTeam.text = "All players";
            }
            NetPlayerViewer[] targetTeamMembers = NetPlayerViewer.GetViewers(item => item.Team == teamData.TeamNumber);
            // When the team's size differs from the row count, every label is destroyed and one
            // row per member is rebuilt; the running pass is stopped, and noYield plus updated let
            // the next pass fill every row at once.
            if (targetTeamMembers.Length != TableItems.Count)
            {
                foreach (Transform scoreColumn in guiComponents.PanelColumnContent)
                {
                    Utils.DeleteAllChild(scoreColumn);
                }
                noYield = true;
                StopAllCoroutines();
                updated = true;
                TableItems.Clear();
                for (int j = 0; j < targetTeamMembers.Length; j++)
                {
                    TableItem newTableItem = new TableItem();
                    newTableItem.TextName = Instantiate(_LabelPrefab.gameObject).GetComponent<Text>();
                    // Columns 0 to 3 of PanelColumnContent take the name, score, defeated and ping
                    // labels, so it needs at least four entries; SetParent with false keeps the
                    // prefab's local layout.
                    newTableItem.TextName.transform.SetParent(guiComponents.PanelColumnContent[0], false);
                    newTableItem.TextName.resizeTextForBestFit = true;

                    newTableItem.TextScore = Instantiate(_LabelPrefab.gameObject).GetComponent<Text>();
                    newTableItem.TextScore.transform.SetParent(guiComponents.PanelColumnContent[1], false);
                    newTableItem.TextScore.resizeTextForBestFit = true;

                    newTableItem.TextDefeated = Instantiate(_LabelPrefab.gameObject).GetComponent<Text>();
                    newTableItem.TextDefeated.transform.SetParent(guiComponents.PanelColumnContent[2], false);
                    newTableItem.TextDefeated.resizeTextForBestFit = true;

                    newTableItem.TextPing = Instantiate(_LabelPrefab.gameObject).GetComponent<Text>();
                    newTableItem.TextPing.transform.SetParent(guiComponents.PanelColumnContent[3], false);
                    newTableItem.TextPing.resizeTextForBestFit = true;

                    TableItems.Add(newTableItem);
                }
            }
        }

        // Detect InGame Player pressing the "Score" button (default Tab)
        if (updated && Input.GetButton("Score"))
        {
            // Clearing updated blocks new passes until the running one finishes, so holding the
            // button repeats passes back to back.
            updated = false;
            StartCoroutine(UpdateCoroutine());
        }
    }

    /// <summary>
    /// Serializable so the header text and column containers can be assigned in the inspector.
    /// </summary>
    [System.Serializable]
    public class GUIComponent
    {
        public Text TextTeam;
        public Transform[] PanelColumnContent;
    }

    /// <summary>
    /// One row's four labels, one per column.
    /// </summary>
    public class TableItem
    {
        public Text TextName;
        public Text TextScore;
        public Text TextDefeated;
        public Text TextPing;
    }

    public bool autoSort = true;
    /// <summary>
    /// While true, the next UpdateCoroutine pass writes all rows without waiting between them.
    /// </summary>
    private bool noYield;
    /// <summary>
    /// True when a new UpdateCoroutine pass may be started.
    /// </summary>
    private bool updated = true;
}
