/*
 * Central OnGUI dispatcher: BSManagedGUI components join a static list when enabled, and GUIGlobal
 * calls OnGUIEvent on each active one in registration order. Destroyed entries are pruned on each
 * registration and each GUI pass, and noGUI suppresses all drawing. An exception in one GUI is
 * logged against that object and the rest still draw. GUI.skin is restored after each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class GUIGlobal : BSObjectBehaviour
{
    static List<BSManagedGUI> allGUI = new List<BSManagedGUI>();
    private static GUIGlobal instance = null;

    public static GUIGlobal Instance
    {
        get { return instance; }
    }

    public static bool noGUI = false;

	public static void RegisterGUI (BSManagedGUI gui)
	{
        if (gui && !allGUI.Contains(gui))
        {
            allGUI.Add(gui);
        }
        CleanUp();
	}

    private static void CleanUp()
    {
        allGUI.RemoveAll(item => item == null);
    }

	void OnEnable ()
	{
        if (instance && instance != this)
        {
            // A second GUIGlobal destroys its own component and leaves the instance as it is.
            // The instance itself, enabled again, stays.
            DestroyImmediate(this);
            return;
        }
        instance = this;
	}

    void OnGUI()
    {
        CleanUp();

        if (noGUI)
            return;

        GUISkin oriSkin = GUI.skin;

        if (allGUI.Count > 0)
        {
            // A copy is iterated, so registrations made during OnGUIEvent do not change the
            // collection mid-loop.
            BSManagedGUI[] guiArray = allGUI.ToArray();

            for (int i = 0; i < guiArray.Length; i++)
            {
				if (guiArray[i] && guiArray[i].isActiveAndEnabled)
                {
                    try
                    {
                        guiArray[i].OnGUIEvent();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(guiArray[i].name + "<" + guiArray[i].GetType().Name + ">: " + e.ToString(), guiArray[i]);
                    }
                    GUI.skin = oriSkin;
                }
            }
        }
    }
}
