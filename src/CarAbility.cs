/*
 * Drives a vehicle bot. On start it matches the configured car entries to the customization
 * models, hooks death and adds itself to the animal's collision checkers. Classic movers get a
 * random car point whenever the route runs out, and Update spins the selected model's wheels each
 * frame. A frontal hit on an Animal damages it and freezes this car, and on death the models are
 * swapped for explosion and smoke effects.
 */
using System;
using System.Collections.Generic;
using ActionPanel;
using AnalyticsPack;
using fXoDm9202VIE8131cXent1659aFunttG;
using UnityEngine;

[TargetRefresh(refreshType = RefreshMask.Timer, refreshMin = 0.2f, refreshMax = 5, refreshTime = 2)]
[Prefix("Автомобиль","Car",PrefixType.Show)]
[RequiredAbility(typeof(PathFindAbility))]
public class CarAbility : PassiveAbility 
{
    public ParticleSystem explosionEffect;
    public GameObject smokeEffectPrefab;
    public float smokeDuration;
    [SerializeField]
    private List<Car> cars;
    private MoveAbility moveAbility;
    private PathFindAbility pathFind;
    private CustomizeModelAbility modelAbility;
    private bool classicMoveAbility;
    
    public override void AbilityStart()
    {
        base.AbilityStart();
        moveAbility = GetAbility<MoveAbility>();
        // Any move ability that is not CarMove counts as classic, and so does a missing one,
        // because the as-cast then yields null.
        classicMoveAbility = moveAbility as CarMove == null;
        pathFind = GetAbility<PathFindAbility>();
        if(classicMoveAbility)
            pathFind.graphMask = 1 << 1;
        modelAbility = GetAbility<CustomizeModelAbility>();
        if (modelAbility != null)
        {
            // An empty serialized list is rebuilt with one entry per customization object. A list
            // whose size matches only fills in missing models. A list of any other size is left
            // untouched.
            if (cars.Count == 0)
            {
                cars = new List<Car>();
                for (int i = 0; i < modelAbility.totalObjects; i++)
                {
                    Car car = new Car();
                    car.carModel = modelAbility.gameObjects[i];
                    cars.Add(car);
                }
            }else if (modelAbility.totalObjects == cars.Count)
            {
                for (int i = 0; i < cars.Count; i++)
                {
                    if(cars[i].carModel == null)
                        cars[i].carModel = modelAbility.gameObjects[i];
                }
            }
        }
        GetAbility<Health>().Death += OnDeath;
        if (explosionEffect != null)
        {
            explosionEffect.gameObject.SetActive(false);
            explosionEffect.Stop();
        }

        // AnimalOnCollisionEnter removes this entry again on its first frontal hit on an Animal.
        animal.collisionCheckers.Add(this);

    }

    public override void Act()
    {
        base.Act();
        if (classicMoveAbility)
        {
            // A new random car point is chosen when there is no target, when it was reached, when
            // the last waypoint is current, or when the path has at most two points.
            if(pathFind.target == null || pathFind.TargetReached || pathFind.CurrentWaypointIndex == pathFind.PathPointsCount-1 || pathFind.PathPointsCount <= 2)
                pathFind.SetTarget(this,BotManager.Instance.carPoints.RandomItem());
        }
    }
    
    

    void Update()
    {
        if (moveAbility.enabled && cars.Count > 0) // Проверяем работу абилки
        {
            int currentCarIndex = 0; // По умолчанию первая модель
            // The customization index picks the wheel set only when there are several car entries
            // and several models; otherwise entry 0 is used.
            if (cars.Count > 1 && modelAbility != null && modelAbility.totalObjects > 1)
                currentCarIndex = modelAbility.selected; // Получаем текущей индекс из модели абилити кастомизации модели
            if (cars[currentCarIndex].wheels != null)
            {
                foreach (Transform wheel in cars[currentCarIndex].wheels)
                {
                    // Degrees per frame are direction z times moveSpeed times frame time times
                    // wheelRotationSpeed; for example, 1 × 5 × 0.02 × 100 turns each wheel 10
                    // degrees.
                    wheel.Rotate(Vector3.right,
                        moveAbility.moveDirection.z * moveAbility.moveSpeed * Time.deltaTime*
                        cars[currentCarIndex].wheelRotationSpeed);
                }
            }
        }
    }

    public override void AnimalOnCollisionEnter(Collision col)
    {
        // Проверка на нос машины. Если уже столкнуло с корпусом отменяем.
        Vector3 forward = transform.TransformDirection(Vector3.forward);
        Vector3 other = col.transform.position - transform.position;
        // A negative dot product means the other object's centre lies behind the car's front, so
        // side and rear contacts are ignored.
        if(Vector3.Dot(forward,other) < 0) return;
        
        Animal hitAnimal = col.gameObject.GetComponent<Animal>(); // Получаем животное
        if (hitAnimal != null) // Проверяем получилось
        {
            this.animal.collisionCheckers.Remove(this);
            AddDeactivator(this);
            this.animal.rb.constraints = RigidbodyConstraints.FreezeAll;
            if (this.animal.cc != null)
                this.animal.cc.enabled = false;
            Health health = hitAnimal.GetAbility<Health>(); // Пытаемся получить хп
            if (health != null) // Проверяем получилось
            {
                health.ApplyDamage(this, "hit by car", 50, false, true);// Запускаем отнятие здоровья от хп
            }
            moveAbility.enabled = false; // Остановка машины
            DestroyManager.Destroy(this.animal.gameObject, 60.0f, false); // Уничтожаем машину
        }
    }

    private void OnDeath(Health health, string message)
    {
        // With no explosion, or one of zero duration, the car is removed at once; otherwise it
        // lives until the explosion has finished.
        float duration = explosionEffect == null ? 0 : explosionEffect.main.duration;
        if (duration == 0)
            DestroyManager.Destroy(animal.gameObject, 0, false);
        else
            Destroy(animal.gameObject,duration);
        if (cars.Count > 0)
        {
            cars.ForEach(car=>car.carModel.SetActive(false));
        }
        if (explosionEffect != null)
        {
            explosionEffect.gameObject.SetActive(true);
            explosionEffect.Play();
        }

        if (smokeEffectPrefab != null)
        {
            GameObject smkEffect = Instantiate(smokeEffectPrefab, transform.position, Quaternion.identity);
            ParticleSystem effectComponent = smkEffect.GetComponent<ParticleSystem>();
            if(effectComponent != null)
                effectComponent.Play();
            // The smoke outlives the explosion by smokeDuration; for example, a 2 s explosion and
            // a smokeDuration of 3 keep the smoke for 5 s.
            Destroy(smkEffect,duration+smokeDuration);
        }
    }
    
    [Serializable]
    class Car
    {
        public GameObject carModel;
        public Transform[] wheels;
        public float wheelRotationSpeed = 100;
    }
}
