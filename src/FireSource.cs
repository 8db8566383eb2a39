/*
 * A fire that toggles on either click. Whether it counts as lit comes from its particle effect
 * playing, not from the isActivated flag that the activate and deactivate steps set.
 */
using UnityEngine;

public class FireSource : ActivatableObject
{
    public float warmthDistance = 3f;
    public float temperature = 80f;
    public ParticleSystem fireFX;

    protected override void LocalActivate()
    {
        fireFX.Play();
        isActivated = true;
    }

    protected override void LocalDeactivate()
    {
        fireFX.Stop();
        isActivated = false;
    }

    public override bool IsActivated()
    {
        return fireFX.isPlaying;
    }

    public override bool CanActivate()
    {
        return true;
    }

    public override void OnLeftClick()
    {
        ActivateDeactivate();
    }

    public override void OnRightClick()
    {
        ActivateDeactivate();
    }
}
