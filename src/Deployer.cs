/*
 * A Weapon subclass whose three fire overloads forward unchanged to the base class, adding no
 * behaviour of its own.
 */
using UnityEngine;

public class Deployer : Weapon {

    public Deployer()
    {
    }

    public override bool fire()
    {
        return base.fire();
    }

    public override bool fire(Vector3 pos)
    {
        return base.fire(pos);
    }

    public override bool fire(Vector3 pos, Vector3 overridedFirePos)
    {
        return base.fire(pos, overridedFirePos);
    }

}
