// Stand-in for the game's own character script: the slot for the local character, which the host
// sets, and the character's Photon view.
using Photon.Pun;
using UnityEngine;

public class Character : MonoBehaviour
{
    public static Character? localCharacter;

    public PhotonView? photonView => GetComponent<PhotonView>();
}
