/*
 * Builds a character from head, body and leg slices at this object's transform and drives their
 * update methods itself. Each Update rebuilds the slices when the chosen character or gender
 * changes, then positions, refreshes and updates legs, body and head in that order. FixedUpdate
 * forwards the physics step, and disabling the component destroys the slices.
 */
using UnityEngine;

class SpawnBystanderBiPed : MonoBehaviour
{
    public CharacterProperties characterToCreate;
    public bool lookAtCamera = true;
    public float dancingTimerOffset;
    public bool beFemale;
    private HeadSlice head;
    private BodySlice body;
    private BiPed legs;

    private void DestoryCharacter()
    {
        if (head != null)
        {
            head.Destroy();
            head = null;
        }
        if (body != null)
        {
            body.Destroy();
            body = null;
        }
        if (legs != null)
        {
            legs.Destroy();
            legs = null;
        }
    }

    private void OnDisable()
    {
        DestoryCharacter();
    }

    private void Update()
    {
        // With no character set, head stays null, so this branch runs again every frame.
        if (head == null || head.properties.characterProperties != characterToCreate || head.beFemale != beFemale)
        {
            DestoryCharacter();
            if (characterToCreate != null)
            {
                head = CharacterSlice.CreateSlice(characterToCreate.head, beFemale) as HeadSlice;
                body = CharacterSlice.CreateSlice(characterToCreate.body, beFemale) as BodySlice;
                legs = CharacterSlice.CreateSlice(characterToCreate.legs, beFemale) as BiPed;
                // The slices are linked explicitly through the legs: head to legs and body to
                // legs, in both directions.
                legs.forcedHeadSlice = head;
                head.forcedBiPedConnection = legs;
                legs.forcedBodySlice = body;
                body.forcedBiPedConnection = legs;

                // All three slices are marked fully zoomed in and flagged as bystanders.
                head.zoomedInAmount = 1f;
                body.zoomedInAmount = 1f;
                legs.zoomedInAmount = 1f;

                head.isBystander = body.isBystander = legs.isBystander = true;
            }

            
        }

        if (head != null)
        {
            head.lookAtCamera = lookAtCamera;
            legs.dancingTimerOffset = dancingTimerOffset;
            // Placement uses lossyScale so any parent scaling carries over to the character.
            legs.AttemptCreation(transform.position, transform.rotation, transform.lossyScale);
            body.AttemptCreation(transform.position, transform.rotation, transform.lossyScale);
            head.AttemptCreation(transform.position, transform.rotation, transform.lossyScale);

            legs.UpdateBodyProperties();
            body.UpdateBodyProperties();
            head.UpdateBodyProperties();

            legs.Update();
            body.Update();
            head.Update();
        }
    }

    private void FixedUpdate()
    {
        if (head != null)
        {
            legs.FixedUpdate();
            body.FixedUpdate();
            head.FixedUpdate();
        }
    }
}
