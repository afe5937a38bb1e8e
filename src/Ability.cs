using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Базовый класс для способностей животных
/// </summary>
/// <remarks>
/// Для доступа ко всем способностям используемым животным воспользуйтесь св-вом Animal.abilities или методами
/// Animal.GetAbility, Animal.GetAbilities
/// </remarks>
/// <summary>
/// Base class for animal ability
/// </summary>
/// <remarks>
/// To access all abilities within animall use Animal.abilities property or methods
/// Animal.GetAbility, Animal.GetAbilities
/// </remarks>
public abstract class Ability : MonoBehaviour {

    // Делегат вызываемый при активации/деактивации способности
    // Delegate called on ability activation/deactivation
    public System.Action<Ability> onActivate, onDeactivate;

    /// <summary>
    /// Животное-владелец способности
    /// An animal which owns the ability
    /// </summary>
    internal Animal animal;

    internal bool playerAbility;
    #region Logic

    [Header("Ability")]
    public bool disableAbilityItself = true; // Отключать объект при деактивации и наоборот
    // Disable game object on deactivation and vice versa

    public bool active { get; protected set; }

    [ColorBackground(ColorBackground.ColorType.DebugOnly)]
    public List<Object> deactivators; // Объекты деактивирующие спасобность

    private delegate void AbilityEvent();

    private event AbilityEvent OnUpdateLevel;

    [ColorBackground(ColorBackground.ColorType.DebugOnly)]
    public int level;


    public bool initialized { get; protected set; }

    /// <summary>
    /// Викликається в Animal.Awake
    /// </summary>
    public virtual void AbilityAwake() {
        // This needs animal assigned before AbilityAwake runs.
        playerAbility = animal == Player.Instance;
        // The list is recreated here, so deactivators added before AbilityAwake are dropped.
        deactivators = new List<Object>();
    }

    /// <summary>
    /// Викликається в Animal.Start
    /// </summary>
    public virtual void AbilityStart() {
        // The first ChangeState runs unconditionally so the game object and listeners match the
        // initial state, even though UpdateState later only acts on a change.
        CheckState();
        ChangeState();
        // This is set after the first ChangeState, so any SetActive there does not run the state
        // handling in OnEnable or OnDisable.
        initialized = true;
    }

    /// <summary>
    /// Викликається при активації способності
    /// </summary>
    protected virtual void OnActivate() {
        if (onActivate != null) onActivate(this);
    }

    /// <summary>
    /// Викликається при деактивації
    /// </summary>
    protected virtual void OnDeactivate() {
        if (onDeactivate != null) onDeactivate(this);
    }

    /// <summary>
    /// Checks ability activity state
    /// </summary>
    protected virtual void CheckState() {
        // The ability is active only while no deactivators remain; an empty list means active.
        active = deactivators.Count == 0;
    }
    protected virtual void OnEnable() {
        // An ability still active was switched on by ChangeState, which tells the listeners itself.
        if (initialized && !active) {
            CheckState();
            ChangeState();
        }
    }

    protected virtual void OnDisable() {
        // An ability already inactive was switched off by ChangeState, which tells the listeners itself.
        if (initialized && active) {
            // This sets the ability inactive without checking deactivators; OnEnable recomputes
            // the state from the list.
            active = false;
            OnDeactivate();
        }
    }

    /// <summary>
    /// Перевіряє стан способності (вкючена/виключена) та активує/деактивує якщо потрібно
    /// </summary>
    protected virtual void UpdateState() {
        var curState = active;
        CheckState();
        // Listeners are notified only when the state actually flips.
        if (active != curState)
            ChangeState();
    }

    protected virtual void ChangeState() {

        // SetActive fires OnEnable or OnDisable on this component; they find the state already set
        // and leave the listeners to the lines below.
        if (disableAbilityItself)
            gameObject.SetActive(active);
        if (active)
            OnActivate();
        else
            OnDeactivate();
    }

    /// <summary>
    /// Додає об'єкт який деактивує способність
    /// </summary>
    public void AddDeactivator(Object deactivator) {
        // Duplicates are ignored, so an object added twice counts once and one removal clears it.
        if (!deactivators.Contains(deactivator)) {
            deactivators.Add(deactivator);
            UpdateState();
        }
    }

    /// <summary>
    /// Видаляє об'єкт який деактивує способність
    /// </summary>
    public bool RemoveDeactivator(Object deactivator) {
        var result = deactivators.Remove(deactivator);
        // This runs even if the object was not in the list; the state is then unchanged and no
        // event fires.
        UpdateState();
        return result;
    }

    #endregion

    /// <summary>
    /// Викликається при вводі користувачем команди для животного
    /// </summary>
    public virtual void Act() { }

    /// <summary>
    /// Возвращает способность данного типа для данного животного
    /// </summary>
    public T GetAbility<T>() where T : Ability {
        return animal.GetAbility<T>();
    }

    public List<T> GetAbilities<T>() where T : Ability {
        return animal.GetAbilities<T>();
    }

    #region Upgradeable
    /// <summary>
    /// Викликається для оновлення характеристик способност відповідно до рівня його владельця
    /// </summary>
    public virtual void UpdateLevel() {
        // Overrides that skip base do not pass the update on to abilities subscribed through
        // SubscribeForLevelUpdate.
        if (OnUpdateLevel != null)
            OnUpdateLevel();
    }

    /// <summary>
    /// Подписывает данную способность на события инфлюэнсеров, чтобы данная способность реагировала на циклическое усиление\ослабление
    /// </summary>
    /// <param name="source">Способность инфлюэнсера</param>
    public void SubscribeForLevelUpdate(Ability source) {
        // Each call adds another handler, so subscribing twice runs UpdateLevel twice per source
        // update.
        source.OnUpdateLevel += UpdateLevel;
    }
    #endregion

    /// <summary>
    /// Подгружает данные, полученные от сервера
    /// </summary>
    public virtual void ApplyCloudData(Animal.CloudAbilitiesData data) {
        // Overrides that load data should not call base, or this warning is still logged.
        Debug.LogWarning("Подгрузка данных для абилки " + GetType() + " еще не готова! Может напишешь? ;)", this);
    }

    #region Callbacks

    /// <summary>
    /// Collider.OnControllerColliderHit.
    /// </summary>
    public virtual void AnimalOnControllerColliderHit(ControllerColliderHit hit) {
        // код в классе наследнике...
    }

    /// <summary>
    /// Collider.OnCollisionEnter.
    /// </summary>
    public virtual void AnimalOnCollisionEnter(Collision col) {
        // код в классе наследнике...
    }

    /// <summary>
    /// Collider.OnCollisionStay.
    /// </summary>
    public virtual void AnimalOnCollisionStay(Collision col) {
        // код в классе наследнике...
    }

    /// <summary>
    /// Collider.OnCollisionExit.
    /// </summary>
    public virtual void AnimalOnCollisionExit(Collision col) {
        // код в классе наследнике...
    }

    /// <summary>
    /// Collider.OnTriggerEnter.
    /// </summary>
    public virtual void AnimalOnTriggerEnter(Collider col) {
        // код в классе наследнике...
    }

    /// <summary>
    /// Collider.OnTriggerStay.
    /// </summary>
    public virtual void AnimalOnTriggerStay(Collider col) {
        // код в классе наследнике...
    }

    /// <summary>
    /// Collider.OnTriggerExit.
    /// </summary>
    public virtual void AnimalOnTriggerExit(Collider col) {
        // код в классе наследнике...
    }
    #endregion

    /// <summary>
    /// Updates analytics event struct.
    /// </summary>
    /// <param name="events">Events.</param>
    /// <remarks>Логика наращивания очков за событие происходит здесь
    /// UpdateAnalyticsParams.</remarks>
    public virtual void UpdateAnalyticsParams(AnalyticsPack.EventsAnimal events) {

    }
}
