// Stand-in for the analytics service package (AnalyticsPack). Not the package's code; written from
// what src calls. Each event is recorded in Analytics.log and printed as "[analytics] ..."; nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Global: Health.cs and SleepAbility.cs name it without a using.</summary>
public static class EventAnimal
{
    public enum ActionType { death, rest, sleepiness }
}

namespace AnalyticsPack.Events
{
    public enum Animals { GetAlly }
}

namespace AnalyticsPack
{
    /// <summary>The animal's parameters sent with each event; the game fills them in through UpdateAllParams.</summary>
    public class EventsAnimal
    {
        public static event Action<EventsAnimal> UpdateAllParams;
        public int age, skin;
        public float health, health_current, hunger, hungry_current, sleep, sleepy_current, endurance, energy_current;

        internal void Refresh() => UpdateAllParams?.Invoke(this);

        public override string ToString() =>
            $"age={age} skin={skin} health={health} health_current={health_current} hunger={hunger} hungry_current={hungry_current} " +
            $"sleep={sleep} sleepy_current={sleepy_current} endurance={endurance} energy_current={energy_current}";
    }

    public class Analytics : MonoBehaviour
    {
        private static Analytics instance;

        /// <summary>The one service object: found in the scene, else made on first use and kept across scenes.</summary>
        public static Analytics Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<Analytics>();
                if (instance == null)
                {
                    instance = new GameObject("Analytics").AddComponent<Analytics>();
                    DontDestroyOnLoad(instance.gameObject);
                }
                return instance;
            }
        }

        /// <summary>Stand-in only: every event recorded, in order.</summary>
        public readonly List<string> log = new List<string>();
        public readonly EventsAnimal animalParams = new EventsAnimal();
        private Events _events;
        public Events events => _events ??= new Events(this);

        /// <summary>Asks the game for the current params, then records the event with them.</summary>
        internal void Record(string evt)
        {
            animalParams.Refresh();
            string line = evt + " | " + animalParams;
            log.Add(line);
            Console.WriteLine("[analytics] " + line);
        }

        public class Events
        {
            public readonly Animal animal;
            public readonly Main main;

            internal Events(Analytics analytics)
            {
                animal = new Animal(analytics);
                main = new Main(analytics);
            }

            public class Animal
            {
                public enum AbilityName { Howl }

                private readonly Analytics analytics;
                internal Animal(Analytics analytics) => this.analytics = analytics;

                public void Action(int id) => analytics.Record("animal.action " + id);
                public void Action(EventAnimal.ActionType type) => analytics.Record("animal.action " + type);
                public void Action(global::AnalyticsPack.Events.Animals action) => analytics.Record("animal.action " + action);
                public void Action(AbilityName ability) => analytics.Record("animal.ability " + ability);
                public void StartMovement(int type) => analytics.Record("animal.start_movement " + type);
                public void SubmissionStart(int task) => analytics.Record("animal.submission_start " + task);
                public void SubmissionComplete(int task) => analytics.Record("animal.submission_complete " + task);
            }

            public class Main
            {
                private readonly Analytics analytics;
                internal Main(Analytics analytics) => this.analytics = analytics;

                public void BuyUpgrade(int kind, int item, float level) =>
                    analytics.Record($"main.buy_upgrade {kind} {item} {level}");
            }
        }
    }
}
