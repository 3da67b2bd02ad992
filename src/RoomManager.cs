/*
 * Builds rooms from the scene hierarchy and inspector setup, and on the server accumulates how
 * long each registered entity spends in each room. On server start, RecalculateRooms creates a
 * Room per setup entry. A RoomData is then made for each Room, and every RoomVolume under that
 * room is bound to it. Entities report visits through OnEnterRoom and OnExitRoom, while a
 * coroutine adds elapsed time. Ports link rooms by name for neighbor lookup, entrance points and
 * activation. CalculateRoomPoint picks a random room point positioned relative to a target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class RoomManager : StaticInstanceNetworked<RoomManager>
{
    /// <summary>
    /// Static and replaced on each server start, then emptied on server stop, so callers iterating
    /// Data see no rooms while no server runs.
    /// </summary>
    private static RoomData[] roomDatas = Array.Empty<RoomData>();

    /// <summary>
    /// Entities and rooms can be created in either order. RegisterEntity seeds existing RoomData,
    /// and OnServerStart seeds each new RoomData from this set.
    /// </summary>
    private static readonly HashSet<RoomEntity> entities = new();

    [SerializeField]
    private RoomSetup[] roomSetup;

    [SerializeField]
    private RoomPort[] ports;

    private Room[] rooms;

    public static RoomData[] Data => roomDatas;

    /// <summary>
    /// Positions of point children across all rooms, rebuilt by RecalculateRooms. Being a set,
    /// identical positions count once.
    /// </summary>
    private static readonly HashSet<Vector3> allRoomPoints = new();

    public static RoomPort[] Ports => Instance.ports;

    protected override void Awake()
    {
        MultiplayerNetworkManager.OnServerStart.SubscribeToEvent(OnServerStart);
        base.Awake();
    }

    private void OnDestroy()
    {
        MultiplayerNetworkManager.OnServerStart.UnsubscribeToEvent(OnServerStart);
    }

    private void OnServerStart()
    {
        RecalculateRooms();
        roomDatas = new RoomData[rooms.Length];
        for (int i = 0; i < roomDatas.Length; i++)
        {
            RoomData roomData = new(rooms[i]);
            roomDatas[i] = roomData;
            foreach (RoomEntity entity in entities)
                roomData.totalTimeSpent.Add(entity, 0);

            foreach (RoomVolume volume in rooms[i].volumesParent
                .GetComponentsInChildren<RoomVolume>())
                volume.Initialize(roomData);
        }
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        roomDatas = Array.Empty<RoomData>();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        StartCoroutine(RoomTimeChecker());
    }

    private static IEnumerator RoomTimeChecker()
    {
        // One WaitForSeconds is reused. Each pass adds the nominal 0.266 seconds, not measured
        // elapsed time.
        WaitForSeconds waiter = new(0.266f);

        while (true)
        {
            yield return waiter;
            // Walks registered entities and adds time only to those currently inside, meaning
            // present in timeSpent. Keys are copied because the loop writes to totalTimeSpent.
            foreach (RoomData roomData in roomDatas)
                foreach (RoomEntity entity in roomData.totalTimeSpent.Keys.ToArray())
                    if (roomData.timeSpent.ContainsKey(entity))
                    {
                        roomData.timeSpent[entity] += 0.266f;
                        roomData.totalTimeSpent[entity] += 0.266f;
                    }
        }
    }

    public static void OnEnterRoom(RoomEntity entity, RoomData data)
    {
        // Starts a fresh per-visit timer. The key's presence is what marks the entity as inside
        // for RoomTimeChecker.
        data.timeSpent[entity] = 0;
        Debug.Log(
            $"{entity.name}, {data.room.roomName} adli odaya girdi! {data.totalTimeSpent[entity]} saniye o odada zaten bulundu...");
    }

    public static void OnExitRoom(RoomEntity entity, RoomData data)
    {
        // The out value is the visit's duration, or 0 when the entity had no entry.
        data.timeSpent.Remove(entity, out float timeSpent);
        Debug.Log(
            $"{entity.name}, {data.room.roomName} odasindan ayrildi! o odada {timeSpent} saniye bulunmustu...");
    }

    public static void RegisterEntity(RoomEntity entity)
    {
        entities.Add(entity);
        // Uses indexer assignment, so registering again resets totals to 0 instead of throwing.
        foreach (RoomData roomData in Data) roomData.totalTimeSpent[entity] = 0;
    }

    public static void UnregisterEntity(RoomEntity entity)
    {
        entities.Remove(entity);
        foreach (RoomData roomData in Data) roomData.totalTimeSpent.Remove(entity);
    }

    public Room GetRoomByName(string roomName)
    {
        // Builds rooms on demand, so lookups work before the server has started.
        if (rooms == null) RecalculateRooms();
        // Linear search by name. The first match wins, and null is returned when nothing matches.
        foreach (Room room in rooms)
            if (room.roomName == roomName)
                return room;

        return null;
    }

    /// <summary>
    /// A deferred iterator. For each port touching room it yields the port and the room at its
    /// other end, which is null if that name matches no room.
    /// </summary>
    public IEnumerable<(RoomPort port, Room room)> GetNeighbors(Room room)
    {
        foreach (RoomPort port in ports)
        {
            bool isRoom0 = port.room0 == room.roomName;
            bool isRoom1 = port.room1 == room.roomName;
            if (isRoom0 || isRoom1)
                yield return new ValueTuple<RoomPort, Room>(port,
                    isRoom0 ? GetRoomByName(port.room1) : GetRoomByName(port.room0));
        }
    }

    /// <summary>
    /// Ports match in either orientation, and the point returned is on the target's side. For
    /// example, with room0 Hall and room1 Kitchen, going from Hall to Kitchen returns room1Point.
    /// </summary>
    public bool HasEntranceToTargetRoom(Room currentRoom, Room targetRoom, out Vector3 point)
    {
        foreach (RoomPort port in ports)
        {
            if (currentRoom.roomName == port.room0 && targetRoom.roomName == port.room1)
            {
                point = port.room1Point.position;
                return true;
            }

            if (targetRoom.roomName == port.room0 && currentRoom.roomName == port.room1)
            {
                point = port.room0Point.position;
                return true;
            }
        }

        point = default;
        return false;
    }

    /// <summary>
    /// Re-enables the room's volume colliders. A port opens only if the neighbor on its far side is
    /// already active.
    /// </summary>
    public void ActivateRoom(Room room, bool dontActivatePort = false)
    {
        room.isDisabled = false;
        foreach (RoomVolume volume in room.volumesParent.GetComponentsInChildren<RoomVolume>())
            volume.ActivateRoom();

        if (dontActivatePort) return;
        foreach ((RoomPort port, Room neighbor) in GetNeighbors(room))
            if (!neighbor.isDisabled)
                port.isDisabled = false;
    }

    private void RecalculateRooms()
    {
        // Relies on the hierarchy layout. Child 0 of this transform has one child per setup entry,
        // in the same order. Each of those has a points parent at child 0 and a volumes parent at
        // child 1.
        rooms = new Room[roomSetup.Length];
        for (int i = 0; i < rooms.Length; i++)
        {
            rooms[i] = new Room
            {
                roomName = roomSetup[i].roomName,
                pointsParent = transform.GetChild(0).GetChild(i).GetChild(0),
                volumesParent = transform.GetChild(0).GetChild(i).GetChild(1),
                isDisabled = roomSetup[i].disabledAtStart
            };
            // Renames the room objects after their setup names, and their point and volume
            // children to 0, 1, 2 and so on.
            rooms[i].pointsParent.name = roomSetup[i].roomName + "_points";
            rooms[i].volumesParent.name = roomSetup[i].roomName + "_volumes";
            transform.GetChild(0).GetChild(i).name = roomSetup[i].roomName;

            int index = 0;
            foreach (Transform point in rooms[i].pointsParent) point.name = (index++).ToString();

            index = 0;
            foreach (Transform point in rooms[i].volumesParent) point.name = (index++).ToString();
        }

        allRoomPoints.Clear();
        foreach (Room room in rooms)
        foreach (Transform child in room.pointsParent.ChildrenActive())
            allRoomPoints.Add(child.position);
    }

    /// <summary>
    /// Picks a random room point whose horizontal distance to target is within [minDistance,
    /// maxDistance], with no ground between, and behind the target: the direction from the point
    /// to the target is within outerAngle of the facing direction.
    /// </summary>
    public bool CalculateRoomPoint(Vector3 target, float targetYaw, float minDistance, float maxDistance,
        out Vector3 point, float outerAngle = 45)
    {
        Vector3 playerForward = MathUtils.Direction(targetYaw);
        // For the default 45 degrees this gives about 0.707. A point passes when the angle between
        // forward and its direction to the target is at most 45 degrees.
        float outerAngleCos = Mathf.Cos(outerAngle * Mathf.Deg2Rad);

        Vector3[] validPoints = allRoomPoints.Where(x =>
        {
            // The candidate is raised by PeekPoint.up before testing. Distance is horizontal only:
            // a point at (3, y, 4) from a target at the origin is 5 away for any y.
            x += PeekManager.PeekPoint.up;
            Vector3 direction = MathUtils.WithoutYAxis(target - x);

            float distance = direction.magnitude;
            if (distance < minDistance || distance > maxDistance)
                return false;

            // Any ground-layer hit between target and raised point rejects it, and trigger
            // colliders are ignored.
            if (Physics.Linecast(target, x, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
                return false;

            direction /= distance;
            // behind
            if (outerAngle > 0 && Vector3.Dot(playerForward, direction) < outerAngleCos)
                return false;

            return true;
        }).ToArray();
        if (validPoints.Length == 0)
        {
            point = default;
            return false;
        }

        // The integer Random.Range excludes its maximum, so every valid index can be chosen.
        point = validPoints[Random.Range(0, validPoints.Length)];
        return true;
    }

    public override bool Weaved() => true;

    [Serializable]
    public struct RoomSetup
    {
        public string roomName;

        public bool disabledAtStart;
    }

    [Serializable]
    public class Room
    {
        public bool isDisabled;

        public string roomName;
        public Transform pointsParent;
        public Transform volumesParent;
    }

    [Serializable]
    public class RoomPort
    {
        public bool isDisabled;

        public string room0;
        public Transform room0Point;

        public string room1;
        public Transform room1Point;
    }

    public class RoomData
    {
        /// <summary>
        /// Accumulates across all visits for each registered entity, while timeSpent holds only
        /// entities currently inside and resets on each entry.
        /// </summary>
        public readonly Dictionary<RoomEntity, float> totalTimeSpent = new();
        public readonly Dictionary<RoomEntity, float> timeSpent = new();

        public Room room;

        public RoomData(Room room)
        {
            this.room = room;
        }

        public RoomEntity GetMostTimeSpendingEntity(bool total, bool onlyPlayers)
        {
            // Starting at 0 means entries of 0 never win. With all values at zero, or no eligible
            // entries, the result is null. On ties the first one found is kept.
            float highest = 0;
            RoomEntity result = null;
            foreach ((RoomEntity entity, float value) in total ? totalTimeSpent : timeSpent)
            {
                if (onlyPlayers)
                    if (!entity.Player.Enabled)
                        continue;

                if (value > highest)
                {
                    highest = value;
                    result = entity;
                }
            }

            return result;
        }

        public RoomEntity GetLeastTimeSpendingEntity(bool total, bool onlyPlayers)
        {
            // Starting at infinity means any eligible entry wins, so null is returned only when
            // there are none.
            float lowest = float.PositiveInfinity;
            RoomEntity result = null;
            foreach ((RoomEntity entity, float value) in total ? totalTimeSpent : timeSpent)
            {
                if (onlyPlayers)
                    if (!entity.Player.Enabled)
                        continue;

                if (value < lowest)
                {
                    lowest = value;
                    result = entity;
                }
            }

            return result;
        }
    }
}
