// The host's part: builds each arena's scene on the stand-ins as Unity's loader would from the scene
// and prefab files, setting what the inspector sets (private [SerializeField] fields too).
using System.Collections.Generic;
using TMPro;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgentsExamples;
using UnityEngine;
using UnityEngine.Events;

public class FlameScene
{
    public ArenaManager Arena;
    public CarAgent Car;
    public CarAgent_01 Car01;
    public Transform TempFolder;
    public Setting Setting;
    public DestoryAroundObjects Clearer;
}

public class CoinScene
{
    public ArenaManager01 Arena;
    public CarAgent_02 Car;
    public HumanAgent_02 Walker;
}

public static class Scenes
{
    // Trees and cars: what a car's raycast looks for.
    public const int TargetLayer = 9;

    public static FlameScene Flame()
    {
        FlameScene scene = new FlameScene();
        Engine.Load(() =>
        {
            ArenaManager arena = Make("Arena").AddComponent<ArenaManager>();
            arena._text = Make("Status").AddComponent<TextMeshProUGUI>();
            arena.GroundObject = Solid("Ground", "ground", Vector3.zero, new Vector3(20, 1, 20)).transform;
            arena.CarZone = Make("CarZone", arena.transform, new Vector3(0, 0, -50), new Vector3(60, 1, 60)).transform;
            arena.TowerZone = Make("TowerZone", arena.transform, new Vector3(0, 0, 50), new Vector3(40, 1, 40)).transform;
            arena.TowerObject = Engine.Prefab(Solid("Tower", "tower", Vector3.zero, new Vector3(4, 10, 4)));
            arena.Blocks = new[]
            {
                Engine.Prefab(Solid("Block", "building", Vector3.zero, new Vector3(6, 6, 6))),
                Engine.Prefab(Solid("LongBlock", "building", Vector3.zero, new Vector3(12, 4, 4)))
            };
            GameObject tree = Engine.Prefab(Solid("Tree", "tree", Vector3.zero, new Vector3(2, 6, 2)));
            tree.layer = TargetLayer;
            tree.AddComponent<DestoryByBullet>();
            arena.Trees = tree;
            arena.Rewards = new[] { Engine.Prefab(Solid("Flame", "reward", Vector3.zero, new Vector3(1, 1, 1))) };
            arena.RewardQty = 5;
            Set(arena, "RewardsPosition", new List<Transform>());

            scene.TempFolder = Make("TempFolder", arena.transform).transform;
            scene.TempFolder.gameObject.tag = "tempfolder";
            Make("TempFolder_reward", arena.transform).tag = "tempfolder_reward";
            Transform cars = Make("TempFolder_car", arena.transform).transform;
            cars.gameObject.tag = "tempfolder_car";

            scene.Car = Car(cars, 1, new Vector3(-5, 0.5f, -50), 4).AddComponent<CarAgent>();
            GameObject car01 = Car(cars, 2, new Vector3(5, 0.5f, -50), 3);
            car01.AddComponent<ModelOverrider>();
            scene.Car01 = car01.AddComponent<CarAgent_01>();

            scene.Setting = Make("Setting").AddComponent<Setting>();
            Make("BrickGeneration", null, new Vector3(0, 5, 0)).AddComponent<BrickGeneration>().BrickObject = Brick();
            GameObject clearer = Solid("Clearer", "Untagged", new Vector3(0, 0, -20), new Vector3(20, 2, 20));
            clearer.transform.parent = arena.transform;
            scene.Clearer = clearer.AddComponent<DestoryAroundObjects>();
            scene.Arena = arena;
        });
        return scene;
    }

    public static CoinScene Coin()
    {
        CoinScene scene = new CoinScene();
        Engine.Load(() =>
        {
            ArenaManager01 arena = Make("CoinArena").AddComponent<ArenaManager01>();
            arena._text = Make("Status").AddComponent<TextMeshProUGUI>();
            arena.TowerObject = Solid("Tower", "tower", new Vector3(0, 0, 40), new Vector3(4, 10, 4));
            arena.TowerZone = Make("TowerZone", arena.transform, new Vector3(0, 0, 40), new Vector3(40, 1, 40)).transform;
            arena.CoinZone = Make("CoinZone", arena.transform, Vector3.zero, new Vector3(60, 1, 60)).transform;
            arena.GoldenCoinObject = Engine.Prefab(Solid("GoldenCoin", "coin", Vector3.zero, new Vector3(1, 1, 1))).AddComponent<GoldenCoin>();
            arena.TempFolder_coin = Make("TempFolder_coin", arena.transform).transform;
            arena.TempFolder_car = Make("TempFolder_car", arena.transform).transform;
            arena.TempFolder_human = Make("TempFolder_human", arena.transform).transform;
            Set(arena, "fishList", new List<GameObject>());
            Make("TempFolder").tag = "tempfolder";

            Vector3 start = new Vector3(-10, 0.5f, -30);
            GameObject car = Solid("Car", "agent", start, new Vector3(2, 1, 4));
            car.transform.parent = arena.TempFolder_car;
            car.AddComponent<Rigidbody>();
            CarController01 controller = car.AddComponent<CarController01>();
            controller.AgentEndEvent = new UnityEvent();
            controller.BrickObject = Brick();
            Set(controller, "motorForce", 1500f);
            Set(controller, "breakForce", 3000f);
            Set(controller, "maxSteerAngle", 30f);
            string[] wheels = { "frontLeft", "frontRight", "rearLeft", "rearRight" };
            string[] meshes = { "frontLeftWheelTransform", "frontRightWheeTransform", "rearLeftWheelTransform", "rearRightWheelTransform" };
            for (int i = 0; i < 4; i++)
            {
                Vector3 offset = new Vector3(i % 2 == 0 ? -1 : 1, -0.2f, i < 2 ? 1.5f : -1.5f);
                Set(controller, wheels[i] + "WheelCollider", Make(wheels[i] + "Wheel", car.transform, start + offset).AddComponent<WheelCollider>());
                Set(controller, meshes[i], Make(wheels[i] + "Mesh", car.transform, start + offset).transform);
            }
            scene.Car = car.AddComponent<CarAgent_02>();
            scene.Car.TeamID = 1;
            scene.Car.MaxStep = 5000;
            Behavior(car, "CarAgent_02", 3);

            GameObject walker = Solid("Walker", "agent", new Vector3(10, 0, -30), new Vector3(1, 2, 1));
            walker.transform.parent = arena.TempFolder_human;
            walker.AddComponent<Rigidbody>();
            scene.Walker = walker.AddComponent<HumanAgent_02>();
            scene.Walker.TeamID = 2;
            scene.Walker.MaxStep = 5000;
            Behavior(walker, "HumanAgent_02", 2);

            arena.CarAgents = new[] { scene.Car };
            arena.HumanAgents = new[] { scene.Walker };
            scene.Arena = arena;
        });
        return scene;
    }

    static GameObject Car(Transform parent, int teamId, Vector3 position, int actions)
    {
        GameObject car = Solid("Car" + teamId, "agent", position, new Vector3(2, 1, 4));
        car.transform.parent = parent;
        car.layer = TargetLayer;
        car.AddComponent<Rigidbody>();
        CarController controller = car.AddComponent<CarController>();
        controller.AgentEndEvent = new UnityEvent();
        controller.axleInfos = new List<AxleInfo>
        {
            new AxleInfo { leftWheel = Wheel(car, -1, 1.5f), rightWheel = Wheel(car, 1, 1.5f), motor = true, steering = true, brake = true },
            new AxleInfo { leftWheel = Wheel(car, -1, -1.5f), rightWheel = Wheel(car, 1, -1.5f), motor = true, brake = true }
        };
        controller.maxMotorTorque = 1000;
        controller.maxSteeringAngle = 50;
        controller.maxBrakeTorque = 2500;
        GameObject bullet = Engine.Prefab(Solid("Bullet", "bullet", Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f)));
        bullet.AddComponent<Rigidbody>();
        bullet.AddComponent<SelfDestory>().LifeTime = 3;
        controller.BulletObject = bullet;
        controller.ShootRate = 0.5f;
        controller.BulletForce = 2000;
        controller.MuzzlePosition = Make("Muzzle", car.transform, position + new Vector3(0, 0.5f, 2.5f)).transform;
        controller._layerMask = 1 << TargetLayer;
        controller.BrickObject = Brick();
        controller.TeamID = teamId;
        controller._Text = Make("Label", car.transform, position + new Vector3(0, 2, 0)).AddComponent<TextMesh>();
        Behavior(car, "Car" + teamId, actions);
        GameObject detector = Make("Detector", car.transform, position - new Vector3(0, 0.5f, 0));
        detector.AddComponent<Collider>();
        detector.AddComponent<CarDetector>();
        return car;
    }

    static WheelCollider Wheel(GameObject car, float side, float along)
    {
        GameObject wheel = Make("Wheel", car.transform, car.transform.position + new Vector3(side, -0.2f, along));
        Make("WheelMesh", wheel.transform, wheel.transform.position);
        return wheel.AddComponent<WheelCollider>();
    }

    static GameObject Brick()
    {
        GameObject brick = Engine.Prefab(Solid("Brick", "Untagged", Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f)));
        brick.AddComponent<SelfDestory>().LifeTime = 5;
        return brick;
    }

    static void Behavior(GameObject agent, string name, int actions)
    {
        BehaviorParameters parameters = agent.AddComponent<BehaviorParameters>();
        parameters.BehaviorName = name;
        parameters.ActionSpec = new ActionSpec(actions);
    }

    static GameObject Solid(string name, string tag, Vector3 position, Vector3 scale)
    {
        GameObject go = Make(name, null, position, scale);
        go.tag = tag;
        go.AddComponent<Collider>();
        return go;
    }

    static GameObject Make(string name, Transform parent = null, Vector3 position = default, Vector3? scale = null)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.transform.localScale = scale ?? go.transform.localScale;
        go.transform.parent = parent;
        return go;
    }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }
}
