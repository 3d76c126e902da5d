/*
 * Radio command source that fills a CommandMenu with its options. The options alternate between an
 * order menu (move, action, hold) and a reply menu (cheers, thanks) on each query, and Reset
 * returns it to the order menu.
 */
using UnityEngine;
using MoonSharp.Interpreter;
using GarlaTo.Pooling;

public class RadioCommBase : BSObjectBehaviour, IRadioComm
{
    public BSObjectBehaviour host;
    public BSObjectBehaviour target;
    int stage = 0;

    public void QueryCommand(CommandMenu cmdMenu)
    {
        cmdMenu.ResetAllButtons();
        switch (stage)
        {
            case 0:
                cmdMenu.AssignButton(cmdMenu.UpButton, "Move Up!", MoveUp);
                cmdMenu.AssignButton(cmdMenu.CenterButton, "<Action>", DoAction);
                cmdMenu.AssignButton(cmdMenu.DownButton, "Hold Here!", HoldPos);
                break;
            case 1:
                cmdMenu.AssignButton(cmdMenu.UpButton, "Cheers!", Cheers);
                cmdMenu.AssignButton(cmdMenu.CenterButton, "Thanks!", Thanks);
                break;
            default:
                stage = 0;
                break;
        }

        // Stage steps from 0 to 1, then from 1 to 2, which wraps to 0, so consecutive calls
        // alternate between the two menus.
        stage++;
        if (stage > 1)
        {
            stage = 0;
        }
    }

    void DoAction() { }

    void MoveUp()
    {

    }

    void HoldPos()
    {
    }

    void Cheers()
    {
    }

    void Thanks()
    {
    }
    void Update()
    {

    }

    public void Reset()
    {
        stage = 0;
    }
}
