/*
 * Keeps a networked object's position and rotation in step across peers using Mirror. The client
 * holding authority sends its transform and rigidbody velocity to the server when it has moved
 * enough; the server stores them in synced variables, and every peer without authority eases
 * toward them each physics step. Authority is handed over when the object is enabled, and released
 * and re-requested by clients when the holder disables it. While it holds authority, the object is
 * also reparented under the chunk that covers its position. If a NetworkTransform is present and
 * the flag is set, that component does the syncing and this script's own sync is skipped.
 */
using Mirror;
using UnityEngine;

public class SyncPositionScript : NetworkBehaviour
{

    Game game;
    public ChunkCoord coord; //The chunk coordinates that this component currently lives under.
    Transform myTransform;
    NetworkIdentity networkIdentity;

    Rigidbody rigidBody;

    /// <summary>
    /// Only the server writes these, through commands. Peers without authority read them as their
    /// targets.
    /// </summary>
    [SyncVar]
    Vector3 syncPos;
    [SyncVar]
    Quaternion syncRot;
    [SyncVar]
    Vector3 syncVelocity;

    /// <summary>
    /// Multiplied by Time.deltaTime to get the fraction of the gap closed per step. For example, 5
    /// * 0.02 = 0.1, so about 10% each FixedUpdate.
    /// </summary>
    [SyncVar]
    public float lerpRate = 5;
    [SyncVar]
    public float lerpRateRotation = 5;
    [SyncVar]
    public float positionSensitivity = 0.01f;
    [SyncVar]
    public float rotationSensitivity = 0.001f;

    Vector3 lastPos;
    Quaternion lastRot;

    /// <summary>
    /// When false, enabling or disabling the object leaves authority untouched.
    /// </summary>
    public bool canChangeAuth = true;

    [SyncVar]
    public bool useNetworkTransform = false;

    void Awake()
    {
        networkIdentity = GetComponent<NetworkIdentity>();
        rigidBody = GetComponent<Rigidbody>();
        myTransform = transform;
        // Seeds the sync values from the current pose, so OnEnable, which follows Awake
        // immediately, keeps the object where it is instead of moving it to the zero vector.
        syncPos = myTransform.position;
        syncRot = myTransform.rotation;
    }

    // Start is called before the first frame update
    void Start()
    {
        game = GameObject.Find("Game").GetComponent<Game>();
        NetworkTransform nt = GetComponent<NetworkTransform>();
        // Peers without authority jump straight to the synced pose rather than lerping from the
        // spawn point.
        if (!hasAuthority)
        {
            transform.position = syncPos;
            transform.rotation = syncRot;
        }
        // Without a NetworkTransform, the flag is forced off, so FixedUpdate runs this script's
        // own sync.
        if (nt != null)
        {
            nt.enabled = useNetworkTransform;
            return;
        }
        this.useNetworkTransform = false;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

    }

    private void OnEnable()
    {
        transform.position = syncPos;
        transform.rotation = syncRot;
        rigidBody.velocity = syncVelocity;
        // game is still null on the first OnEnable because Start has not run yet, so authority is
        // only requested on later re-enables.
        if (game == null || !canChangeAuth)
        {
            return;
        }
        if (isServer)
        {
            // The server hands authority to connection id 0 directly. A client asks through a
            // command instead.
            SetAuth(NetworkServer.connections[0]);
        }
        else
        {
            CmdRequestAuth(game.player.GetComponent<NetworkIdentity>().connectionToClient);
        }
    }

    private void OnDisable()
    {
        if (!canChangeAuth)
        {
            return;
        }
        // Only the current holder releases authority. The server then asks clients to request it
        // again.
        if (hasAuthority)
        {
            CmdAssignNewAuthority();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(tag == "Player")
        {
            return;
        }

        if (hasAuthority)
        {
            ChunkCoord newCoords = game.world.GetChunkCoordFromVector3(transform.position);
            // A missing parent also triggers a move, which covers an object that has not yet been
            // placed under a chunk.
            if (!newCoords.Equals(coord) || transform.parent == null)
            {
                CmdMoveChunks(newCoords);
            }

        }
    }

    [Command]
    void CmdMoveChunks(ChunkCoord newCoord)
    {
        GameObject chunk = game.world.GetChunkFromCoord(newCoord);
        if (chunk != null)
        {
            // The ClientRpc runs on every client, so all peers reparent the object and update
            // coord.
            RpcMoveChunks(newCoord, chunk);
        }
    }

    [ClientRpc]
    void RpcMoveChunks(ChunkCoord coord, GameObject chunkObject)
    {
        transform.SetParent(chunkObject.transform);
        this.coord = coord;
    }

    void FixedUpdate()
    {
        if (useNetworkTransform)
        {
            return;
        }
        TransmitPosition();
        LerpPosition();
    }

    [Command(ignoreAuthority = true)] //If requesting auth, they will not have auth.
    void CmdRequestAuth(NetworkConnectionToClient connection)
    {
        // Authority is granted either to connection 0 while the object is active, or to any
        // connection while the object is inactive and has no owner.
        Debug.Log("(SyncPositionScript) Requesting auth from: " + connection);
        //Only assign authority if we are sure this connection is valid.
        //Currently only the collector cart has a valid connection due to having one player ever connected.
        if ((connection == NetworkServer.connections[0] && isActiveAndEnabled) ||
            (!isActiveAndEnabled && networkIdentity.connectionToClient == null)) //Or if we are inactive, and have no authority yet.
        {
            Debug.Log("(SyncPositionScript) Pre-setting auth to: " + connection);
            SetAuth(connection);
        }
    }

    [Command(ignoreAuthority = true)] //If requesting auth, they will not have auth.
    void CmdSetAuth(NetworkConnectionToClient connection)
    {
        //Authority may only be handed to the host connection this way.
        if (connection != null && connection == NetworkServer.connections[0])
        {
            SetAuth(connection);
        }
    }

    [Server]
    void SetAuth(NetworkConnectionToClient connection)
    {
        Debug.Log("(SyncPositionScript) Setting auth to: " + connection);
        // AssignClientAuthority will not take an object that already has an owner, so the current
        // owner is removed first.
        networkIdentity.RemoveClientAuthority();
        networkIdentity.AssignClientAuthority(connection);
        TargetNotifyHasAuth(connection);
    }

    [TargetRpc]
    void TargetNotifyHasAuth(NetworkConnection connection)
    {
        Debug.Log("(SyncPositionScript) You have auth");
    }

    [Command(ignoreAuthority = true)]
    void CmdAssignNewAuthority()
    {
        Debug.Log("(SyncPositionScript) Assigning new auth.");
        networkIdentity.RemoveClientAuthority();
        RpcForceRequestAuth();
    }

    [ClientRpc]
    void RpcForceRequestAuth()
    {
        Debug.Log("(SyncPositionScript) Force requesting Auth. (" + game.player.GetComponent<NetworkIdentity>().connectionToClient + ") activeAndEnabled: " + isActiveAndEnabled);
        // Copies that are inactive do not ask for authority.
        if (isActiveAndEnabled)
        {
            CmdRequestAuth(game.player.GetComponent<NetworkIdentity>().connectionToClient);
        }
    }

    void LerpPosition()
    {
        // The authority holder moves the object itself. Only the other peers follow the sync
        // values.
        if (!hasAuthority)
        {
            myTransform.position = Vector3.Lerp(myTransform.position, syncPos, Time.deltaTime * lerpRate);
            myTransform.rotation = Quaternion.Lerp(myTransform.rotation, syncRot, Time.deltaTime * lerpRateRotation);
        }
    }

    [ClientCallback]
    void TransmitPosition()
    {
        if (!NetworkClient.active) { return; }
        // Moving 0.005 units per step with the default 0.01 threshold sends on every third step:
        // 0.005, then 0.010 (not greater), then 0.015.
        if (hasAuthority && (Vector3.Distance(myTransform.position, lastPos) > positionSensitivity ||
            Quaternion.Angle(myTransform.rotation, lastRot) > rotationSensitivity))
        {
            this.CmdProvidePositionToServer(myTransform.position, myTransform.rotation);
            // Velocity is only applied back to the rigidbody in OnEnable.
            this.CmdProvideVelocityToServer(rigidBody.velocity);
            lastPos = myTransform.position;
            lastRot = myTransform.rotation;
        }
    }

    [Command]
    void CmdProvidePositionToServer(Vector3 pos, Quaternion rot)
    {
        syncPos = pos;
        syncRot = rot;
    }

    [Command]
    void CmdProvideVelocityToServer(Vector3 velocity)
    {
        syncVelocity = velocity;
    }

    /// <summary>
    /// Because both fields are SyncVars, values set here on the server reach every client.
    /// </summary>
    [Command]
    void CmdUpdateVars(float lerpRate, float positionSensitivity)
    {
        this.lerpRate = lerpRate;
        this.positionSensitivity = positionSensitivity;
    }
}
