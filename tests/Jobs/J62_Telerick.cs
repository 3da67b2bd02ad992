/*
 * A test that meeting the Telerick robot advances the story. Standing near the robot activates the
 * listen objective, and its first-meeting dialog fires the firstmet map event after its lines
 * finish. The robot is built inactive with its sound, path, faces and dialogs wired in before it
 * wakes.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Splines;
using Xunit;
using T = YozgatTelerick;

namespace Tests
{
    public class J62_TelerickTests
    {
        public J62_TelerickTests() => TestWorld.Fresh();

        /// <summary>
        /// A dialog play with one happy line after a 0.5 s delay; afterEvent names the map event
        /// raised once it finishes.
        /// </summary>
        static T.TelerickDialogPlay Line(string name, string afterEvent) => new T.TelerickDialogPlay
        {
            customName = name,
            afterEvent = afterEvent,
            dialogs = new[] { new T.Dialogue { delay = 0.5f, face = T.TelerickFace.Happy } }
        };

        [Fact]
        public void J62_MeetingTelerickProgressesStoryAndPlaysDialog()
        {
            SaveSocket.Load();
            var objectives = MapScene.Plain<ObjectiveManager>("Objectives");
            var listen = new Objective { name = "yozgat_listen", displayName = "obj_listen" };
            // Only the big-house objective starts active; the listen objective is activated by the
            // meeting.
            TestWorld.Set(objectives, "objectives", new[] { new Objective { name = "yozgat_bighouse", activated = true }, listen });
            int firstMeet = 0;
            var evt = new UnityEvent();
            evt.AddListener(() => firstMeet++);
            var events = MapScene.Networked<MapEvents>("MapEvents", -1);
            // The firstmet map event counts how many times it is raised.
            events.mapEventsDict["firstmet"] = new MapEvent { eventType = "firstmet", mapEvent = evt };

            var go = new GameObject("Telerick");
            go.SetActive(false);
            go.AddComponent<Mirror.NetworkIdentity>();
            var robot = go.AddComponent<T>();
            GameObject sound = TestWorld.Child(go, "sound");
            TestWorld.Set(robot, "drillMovementSource", sound.AddComponent<AudioSource>());
            sound.AddComponent<VolumeMultiple>();
            TestWorld.Set(robot, "drillMovement", sound.AddComponent<VolumeMultiplier>());
            TestWorld.Fill(robot, 1);
            robot.GetComponentInChildren<SplineContainer>(true).Spline = new Spline(new[] { new BezierKnot(new float3(0, 0, 0)), new BezierKnot(new float3(0, 0, 10)) });
            TestWorld.Set(robot, "splineEnds", new[] { 1f });
            // Eight faces, each with a 1-by-1 texture.
            var faces = new T.TelerickFaceDetails[8];
            for (int i = 0; i < faces.Length; i++)
            {
                faces[i] = new T.TelerickFaceDetails { face = new Texture2D(1, 1) };
            }
            TestWorld.Set(robot, "faceDetails", faces);
            TestWorld.Set(robot, "idleAnimation", new[] { new Texture2D(1, 1) });
            TestWorld.Set(robot, "dialogs", new[]
            {
                new T.TelerickDialogEvent { playEvents = new[] { Line("firstmeet_shared", ""), Line("firstmeet", "firstmet") } },
                new T.TelerickDialogEvent(), new T.TelerickDialogEvent(), new T.TelerickDialogEvent()
            });
            go.SetActive(true);
            var game = TestWorld.Host();
            game.Local.data.noclip = true;
            // The player stands 3 units along the robot's 10-unit path.
            game.Local.transform.position = new Vector3(0, 0, 3);

            Driver.RunFor(1.1f);
            Assert.True(listen.activated);
            // firstmet has not fired by 4.3 s but has fired once by 5.3 s.
            Driver.RunFor(3.2f);
            Assert.Equal(0, firstMeet);
            Driver.RunFor(1f);
            Assert.Equal(1, firstMeet);
            Assert.True(robot.DoesPreventLonelinessTowards(game.Local));
        }
    }
}
