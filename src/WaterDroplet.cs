/*
 * Screen-space droplets keep a shared static registry, joining it in Awake and leaving it in
 * OnDestroy. Each frame, a textured droplet at least 512 wide drifts randomly downward while
 * narrower ones fade out. It then absorbs any droplet no wider than itself whose centre lies
 * inside its rectangle. Dead registry entries found during that scan are pruned afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class WaterDroplet : RotatableGuiItem
{
    private static List<WaterDroplet> allDroplets = new List<WaterDroplet>();
    public static WaterDroplet[]  AllDroplets
    {
        get
        {
            // Returns a snapshot, so Update can loop over droplets while Destroy and OnDestroy
            // change the list.
            return allDroplets.ToArray();
        }
    }

    public static void CleanUpNull()
    {
        allDroplets.RemoveAll((item)=> item == null);
    }

    void Awake()
    {
        if (!allDroplets.Contains(this))
            allDroplets.Add(this);
    }

    public Vector2 preferedSize;
    public float fallSpeed = 100;
    public float fadeSpeed = 0.2f;

    public override void Start()
    {
        base.Start();
        useCenterCamera = false;

    }

    public bool IsCollide(WaterDroplet other)
    {
        // Overlap test treating pos as the minimum corner and size as the extent; touching edges
        // count as overlap.
        return (pos.x <= other.pos.x + other.size.x && pos.x + size.x >= other.pos.x && pos.y <= other.pos.y + other.size.y && pos.y + size.y >= other.pos.y);
    }

    public bool IsSoftCollide(WaterDroplet other)
    {
        // True when this droplet's centre lies in other's rectangle; pos (0,0) and size (10,10)
        // give centre (5,5), which falls inside other at (4,4) with size (2,2).
        return (pos.x + size.x/2 <= other.pos.x + other.size.x && pos.x + size.x / 2 >= other.pos.x 
            && pos.y + size.y / 2 <= other.pos.y + other.size.y && pos.y + size.y /2 >= other.pos.y);
    }

    public bool IsInside(WaterDroplet other)
    {
        // True only when other's whole rectangle lies within this one.
        return (pos.x <= other.pos.x && pos.x + size.x >= other.pos.x + other.size.x && pos.y <= other.pos.y && pos.y + size.y >= other.pos.y + other.size.y);
    }

    void Update()
    {
        useCenterCamera = false;
        if (texture)
        {
            if (size.x >= 512)
            {
                if (UnityEngine.Random.value >= 0.5f)
                {
                    // With fallSpeed 100, size.y 600 and deltaTime 0.02, the step is 2 plus 2 to
                    // 12, so 4 to 14 pixels.
                    pos.y += fallSpeed * Time.deltaTime + UnityEngine.Random.Range(fallSpeed, size.y)*Time.deltaTime;
                    pos.x += UnityEngine.Random.Range(-size.x, size.x) * Time.deltaTime;
                }
            }
            else
            {

                if (alpha > 0)
                {
                    alpha -= Time.deltaTime * fadeSpeed;
                    if (alpha <= 0)
                    {
                        Destroy(this);
                    }
                }
            }

            bool cleanUpRequire = false;
            foreach (var item in AllDroplets)
	        {
                if (item)
                {
                    // item != this is needed because a droplet's own centre always lies inside its
                    // own rectangle.
                    if (IsSoftCollide(item) && item != this && size.x >= item.size.x)
                    {
                        pos = new Vector2((pos.x + item.pos.x) / 2, (pos.y + item.pos.y) / 2);
                        // The absorber grows by half the absorbed size, so a width of 100
                        // absorbing 50 becomes 125.
                        size += item.size / 2;
                        preferedSize += item.preferedSize/ 2;
                        Destroy(item);

                    }
                }
                else
                {
                    cleanUpRequire = true;

                }
	        }
            if (cleanUpRequire)
                CleanUpNull();

            if (pos.y - size.y/2 >= Screen.height)
                Destroy(this);
            // Size eases toward preferedSize at a rate scaled by fadeSpeed.
            size = Vector2.Lerp(size, preferedSize, fadeSpeed * Time.deltaTime);
        }
        else
        {

            Destroy(this);
        }
    }

    void OnDestroy()
    {
        allDroplets.Remove(this);
    }
}
