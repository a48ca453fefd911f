/*
 * Drives one character, either the player or an enemy, chosen by isPlayer. Nothing runs until
 * waitForPlayer sees the level generated and the static player set. After that, the player path
 * handles inventory and stats input, camera-relative movement and, on its combat turn, melee or
 * spell attacks on enemies in view. Enemies run an Idle, Alert and Combat state machine that
 * wanders, chases a player seen in the view cone and joins combatManager.combatEnemies. Both sides
 * attack through coroutines that hold an animation flag for a delay, reset settings.attackType to
 * 0 and then apply attackDamage. The static player, playerAI and overrideMovement are shared by
 * every instance, and this class reads combatTurn and isInCombat but never assigns them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Start fetches both components with GetComponent, so Unity adds them automatically when this
/// script is attached.
/// </summary>
[RequireComponent (typeof (combatSettings))]
[RequireComponent (typeof (characterMovement))]

public class AI : MonoBehaviour {

    /// <summary>
    /// Idle switches to Alert once the player is inside the view cone and closer than this many
    /// units.
    /// </summary>
    public float alertRadius = 25.0f;
    /// <summary>
    /// Alert switches to Combat when the seen player comes closer than this; with the defaults an
    /// enemy notices at 25 units and engages at 15.
    /// </summary>
    public float combatRadius = 15.0f;
    /// <summary>
    /// Alert and Combat both fall back to Idle once the player is farther than this; a value below
    /// combatRadius would end combat on the frame it starts whenever the player stands between the
    /// two distances.
    /// </summary>
    public float fleeRadius = 40.0f;
    /// <summary>
    /// Compared against Vector3.Angle, which returns 0 to 180 degrees between forward and the
    /// flattened direction to the player, so 45 gives a 90 degree cone in total.
    /// </summary>
    public float viewAngle = 45.0f;
    RaycastHit hit;
    
    /// <summary>
    /// State for non-player characters; Update dispatches on it each frame and only the behaviour
    /// methods change it.
    /// </summary>
    AIMode mode;

    /// <summary>
    /// Seconds without the player in view before Alert gives up and returns to Idle.
    /// </summary>
    public float returnIdleTime = 3.0f;
    /// <summary>
    /// Horizontal distance from the wander target at which Idle counts as arrived and starts
    /// waiting.
    /// </summary>
    public float idleArriveDist = 1.0f;
    /// <summary>
    /// Radius of the sphere around the character from which the next wander target is drawn; only
    /// its x and z steer movement.
    /// </summary>
    public float randomMoveRadius = 5.0f;
    /// <summary>
    /// Seconds an idle character stands at its target before drawing a new one.
    /// </summary>
    public float waitDelay = 2.0f;
    public float combatTimer = 5.0f;

    /// <summary>
    /// Time.timeSinceLevelLoad of the last Alert frame with the player inside the view cone.
    /// </summary>
    private float lastSpottedPlayerTime;

    /// <summary>
    /// This class never assigns either flag; isInCombat selects combat or free behaviour, and
    /// combatTurn gates attacks, combat movement and item use.
    /// </summary>
    [HideInInspector]
    public bool combatTurn = false,isInCombat=false;
    /// <summary>
    /// Holds the previous isInCombat value on the player so the marker is swapped once per
    /// transition instead of every frame.
    /// </summary>
    bool wasInCombatAlready = false;

    /// <summary>
    /// Current steering target: a wander point in Idle, the player's last seen position in Alert
    /// and Combat. Movement replaces its y with the character's own height.
    /// </summary>
    Vector3 MoveToPos;
    /// <summary>
    /// Idle refreshes this every frame while walking, so the waitDelay check measures only time
    /// spent standing at the target.
    /// </summary>
    float lastWaitedDelayTime;
    [HideInInspector]
    public characterMovement charMove;
    Quaternion targetRotation;

    /// <summary>
    /// Selects the player path in Start and Update; each instance with this set overwrites the
    /// static player and playerAI in Start.
    /// </summary>
    public bool isPlayer = false;

    [HideInInspector]
    public float startCombatTimer = 0.0f;

    /// <summary>
    /// Filled by GetComponent&lt;AI&gt;() in Start and passed to combatManager and the inventory as
    /// this character.
    /// </summary>
    [HideInInspector]
    public AI myScript;
    /// <summary>
    /// Set by the player's Start and kept across scene loads; every enemy measures distances to it,
    /// and waitForPlayer keeps all instances idle until it exists.
    /// </summary>
    public static GameObject player;

    public Transform cameraLookAt;

    /// <summary>
    /// Marker prefabs spawned above the character: index 0 on returning to Idle or leaving combat,
    /// 1 on becoming alert or, for the player, entering combat, 2 when an enemy enters Combat.
    /// </summary>
    public GameObject[] alertStates;
    /// <summary>
    /// The marker instance currently shown; setNewAIState replaces it and alertUpdate destroys it
    /// after two seconds.
    /// </summary>
    GameObject alert;

    [HideInInspector]
    public combatSettings settings;

    CharacterController controller;

    /// <summary>
    /// Cached in Start, and again in OnDrawGizmos for editor drawing.
    /// </summary>
    Transform movementTransform;

    /// <summary>
    /// Main camera transform; player movement and facing are computed relative to its yaw.
    /// </summary>
    [HideInInspector]
    public Transform cameraTransform;
    float movementCameraRotation;
    Vector3 relativeRight;
    Vector3 relativeForward;
    /// <summary>
    /// Raw input axes, x from Horizontal and y from Vertical, fed to VecToAngle for facing.
    /// </summary>
    Vector2 rotationHeading;

    /// <summary>
    /// Toggled by Tab in playerUseInventory; while true the player cannot move or attack.
    /// </summary>
    [HideInInspector]
    public bool inventoryOpen = false;
    /// <summary>
    /// Toggled by the O key in playerOpenStats.
    /// </summary>
    [HideInInspector]
    public bool statsOpen = false;
    public inventory thisInventory;
    Item selectedItem;
    /// <summary>
    /// Zero-based index into whichever list the inventory panel shows: combatInventory during
    /// combat, thisInventory.myInventory otherwise.
    /// </summary>
    int inventoryID;

    /// <summary>
    /// While true, every instance skips Update entirely, the player included.
    /// </summary>
    public static bool overrideMovement;

    public GameObject[] randomLootDrop;

    /// <summary>
    /// Set by waitForPlayer; Update does nothing until then.
    /// </summary>
    bool hasPlayerInitialized = false;

    Animator anim;

    public GameObject deathRagdoll;
    /// <summary>
    /// On enemies, shield and weapon each have an independent 50 percent chance of being destroyed
    /// in Start.
    /// </summary>
    public GameObject shield;
    public GameObject weapon;

    /// <summary>
    /// Caches components and the main camera, so Camera.main must exist when the character spawns.
    /// The player registers itself in the static fields and becomes the orbit camera's target,
    /// while enemies randomize their gear. The coroutine started last keeps Update idle until the
    /// level and the player exist.
    /// </summary>
    void Start() {
        movementTransform = transform;
        controller = gameObject.GetComponent<CharacterController>();
        cameraTransform = Camera.main.transform;
        anim = gameObject.GetComponent<Animator>();
        if (!thisInventory)
        {
            if (isPlayer)
            {
                Debug.LogError("No Inventory was set!");
            }
        }
        MoveToPos = movementTransform.position;
        charMove = gameObject.GetComponent<characterMovement>();
        settings = gameObject.GetComponent<combatSettings>();
        myScript = gameObject.GetComponent<AI>();
        if (isPlayer)
        {
            playerAI = myScript;
            player = gameObject;
            // Keeping the player across scene loads keeps the static player reference valid for
            // enemies spawned in later levels.
            DontDestroyOnLoad(player);

            //Change cam target
            MouseOrbit camOrbit = Camera.main.GetComponent<MouseOrbit>();
            if (camOrbit)
            {
                camOrbit.target = movementTransform;
            }
        }
        else
        {
            if (shield)
            {
                //randomized shield and weapon
                float rnd = UnityEngine.Random.value * 100.0f;
                // Random.value lies between 0 and 1, so scaled by 100, values under 50 occur about
                // half the time.
                if (rnd < 50.0f)
                {
                    Destroy(shield);
                }
            }
            if (weapon)
            {
                float rnd = UnityEngine.Random.value * 100.0f;
                if (rnd < 50.0f)
                {
                    Destroy(weapon);
                }
            }
        }

        StartCoroutine(waitForPlayer());
        
    }

    /// <summary>
    /// Polls once per frame (yield return 0) until generateTerrain reports the level built and a
    /// player has registered, then lets Update run.
    /// </summary>
    IEnumerator waitForPlayer()
    {
        while (!generateTerrain.hasGeneratedLevel)
        {
            yield return 0;
        }
        while (!player)
        {
            yield return 0;
        }
        hasPlayerInitialized = true;
    }

    /// <summary>
    /// The null check covers a marker that setNewAIState already destroyed within the two seconds,
    /// since a destroyed Unity object compares as false.
    /// </summary>
    IEnumerator alertUpdate(GameObject marker) {
        yield return new WaitForSeconds(2.0f);
        if (marker) {
            Destroy(marker);
        }
    }

    /// <summary>
    /// Replaces any current marker with a new instance of state, placed alertHeight units above the
    /// character and parented so it follows, then schedules its removal.
    /// </summary>
    void setNewAIState(GameObject state) {
        if (alert) {
            Destroy(alert);
        }
        alert = (GameObject)Instantiate(state, new Vector3(movementTransform.position.x, movementTransform.position.y + alertHeight, movementTransform.position.z), movementTransform.rotation);
        alert.transform.parent = movementTransform;
        StartCoroutine(alertUpdate(alert));
    }

    //States
    public float alertHeight = 1.0f;

    /// <summary>
    /// Snapshot of thisInventory.combatInventory(), rebuilt when the panel opens and after each use
    /// so that inventoryID indexes the current list.
    /// </summary>
    List<Item> combatInventory = new List<Item>();

    /// <summary>
    /// Order matters: nothing runs before waitForPlayer finishes or while overrideMovement is set.
    /// After that, the player handles its own input and returns, and enemies dispatch on mode.
    /// </summary>
    private void Update() {

        if (!hasPlayerInitialized) {
            return;
        }

        if (overrideMovement) {
            return;
        }

        if (isPlayer) {
            // Entering combat shows marker 1 once and leaving shows marker 0 once, with
            // wasInCombatAlready holding the previous state.
            if (isInCombat)
            {
                if (!wasInCombatAlready)
                {
                    wasInCombatAlready = true;
                    setNewAIState(alertStates[1]);
                }
            }

            if (!isInCombat)
            {
                if (wasInCombatAlready)
                {
                    wasInCombatAlready = false;
                    setNewAIState(alertStates[0]);
                }
            }

            CombatBehaviourPlayer();
            return;
        }

        switch (mode)
        {
            case AIMode.Idle:
                IdleBehaviour();
                break;
            case AIMode.Alert:
                AlertBehaviour();
                break;
            case AIMode.Combat:
                CombatBehaviour();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Collects registered combat enemies that are within 30 degrees of this character's flattened
    /// forward and closer than range to the player object. Example: with a melee range of 3, an
    /// enemy 20 degrees off forward at 2 units is included, while one at 40 degrees is not.
    /// </summary>
    private List<AI> returnAIInPlayerView(float range) {
        List<AI> getAIList = new List<AI>();
        foreach (AI ai in combatManager.combatEnemies) {
            if (Vector3.Angle(movementTransform.forward, new Vector3(ai.gameObject.transform.position.x, 0.0f, ai.gameObject.transform.position.z) - new Vector3(movementTransform.position.x, 0.0f, movementTransform.position.z)) < 30.0f) {
                if (Vector3.Distance(player.transform.position, ai.gameObject.transform.position) < range) {
                    getAIList.Add(ai);
                }
            }
        }
        return getAIList;
    }

    /// <summary>
    /// Moves the player relative to the camera's yaw using the movement axes and turns it toward
    /// the input direction. Skips everything when no camera is cached, while the inventory is open,
    /// or while an item use is playing.
    /// </summary>
    void doPlayerMovement() {

        if (!cameraTransform) {
            return;
        }

        if (inventoryOpen) {
            if (anim) {
                anim.SetBool("Movement", false);
            }
            return;
        }

        //cant move if attacking while in place
        if (settings.attackType == 3) {
            // attackType 3 is set by item use in playerUseInventory and cleared by doAttackPlayer
            // after itemDelay.
            return;
        }

        // Get the input vector from kayboard or analog stick
        rotationHeading = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));

        // Get the camera's relative directions, without incluiding the vertical tilt.
        relativeRight = cameraTransform.TransformDirection(Vector3.right);
        // Flattening forward before normalizing keeps a tilted camera from pushing the player into
        // the ground and keeps speed independent of pitch.
        relativeForward = cameraTransform.TransformDirection(Vector3.forward);
        relativeForward.y = 0;
        movementCameraRotation = cameraTransform.eulerAngles.y;

        // We only want horizontal movement and forward/backward movement
        controller.Move(relativeForward.normalized * (settings.characterSpeed * rotationHeading.y) * Time.deltaTime);
        // Each axis scales its own Move call, so a diagonal input of (1, 1) moves about 1.41 times
        // characterSpeed.
        controller.Move(relativeRight.normalized * (settings.characterSpeed * rotationHeading.x) * Time.deltaTime);

        // In combat the facing updates every frame, even with no input; with zero input VecToAngle
        // returns 0, so the player turns toward the camera's forward.
        if (isInCombat) {
            movementTransform.rotation = Quaternion.Slerp(movementTransform.rotation, Quaternion.Euler(Vector3.up * (VecToAngle(rotationHeading) + movementCameraRotation)), 4.0f * Time.deltaTime);
        }

        // Inputs whose absolute values sum under 0.25 count as standing still, e.g. (0.1, 0.1)
        // sums to 0.2; out of combat, facing only follows input above this threshold.
        if ((Mathf.Abs(rotationHeading.x) + Mathf.Abs(rotationHeading.y)) > 0.25f) {
            if (anim) {
                anim.SetBool("Movement", true);
            }
            if (!isInCombat) {
                movementTransform.rotation = Quaternion.Slerp(movementTransform.rotation, Quaternion.Euler(Vector3.up * (VecToAngle(rotationHeading) + movementCameraRotation)), 4.0f * Time.deltaTime);
            }
        } else {
            if (anim) {
                anim.SetBool("Movement", false);
            }
        }
    }

    /// <summary>
    /// Damage is the ceiling of base times strength over defense: base 3, strength 10 and defense 4
    /// give 7.5, rounded up to 8. A defense total of zero makes the ratio infinite or undefined.
    /// </summary>
    int attackDamage(float baseDmg, float str, float def) {
        return Mathf.CeilToInt(baseDmg * (str / def));
    }

    /// <summary>
    /// Clears the Movement flag, holds the animType flag for delay seconds, then resets attackType
    /// to 0 so input resumes. Damage applies only if it is still the player's turn and an effect
    /// prefab was given. Item use passes null, so it only plays the animation and blocks movement.
    /// Each enemy returned by returnAIInPlayerView gets a copy of the effect and loses health.
    /// </summary>
    IEnumerator doAttackPlayer(GameObject attack, float delay, string animType, bool isSpell) {

        if (anim) {
            anim.SetBool("Movement", false);
        }

        if (anim) {
            anim.SetBool(animType, true);
        }

        yield return new WaitForSeconds(delay);

        if (anim) {
            anim.SetBool(animType, false);
        }
        settings.attackType = 0;

        if (!combatTurn) {
            yield break;
        }

        if (!attack) {
            yield break;
        }

        List<AI> aiInRange;
        if (!isSpell) {
            aiInRange = returnAIInPlayerView(settings.meleeRange);
        } else {
            aiInRange = returnAIInPlayerView(settings.spellRange);
        }
        foreach (AI ai in aiInRange) {
            GameObject particle = (GameObject)Instantiate(attack, ai.gameObject.transform.position, Quaternion.identity);
            ParticleSystem partSys = particle.GetComponentInChildren<ParticleSystem>();
            // The effect prefab needs a ParticleSystem in its children; the copy is removed after
            // the system's duration plus one particle lifetime.
            Destroy(particle, partSys.duration + partSys.startLifetime);
            // Spells use Level times the effect's MagicAttackDamage as the base against Magic, or
            // Level alone when no spellDamageFX is present; melee uses Level against Attack.
            if (isSpell) {
                float MagicDamage = 1.0f;
                if (particle)
                {
                    spellDamageFX sdf = particle.GetComponent<spellDamageFX>();
                    if (sdf)
                    {
                        MagicDamage = sdf.MagicAttackDamage;
                    }
                }
                ai.settings.Health -= attackDamage((settings.Level * MagicDamage), settings.Magic + settings.MagicBonus, ai.settings.Defense + ai.settings.DefenseBonus);
            } else {
                ai.settings.Health -= attackDamage(settings.Level, settings.Attack + settings.AttackBonus, ai.settings.Defense + ai.settings.DefenseBonus);
            }
        }
    }

    /// <summary>
    /// Returns the compass heading of the input in degrees with 0 straight ahead: (0, 1) gives 0,
    /// (1, 0) gives 90, (0, -1) gives 180 and (-1, 0) gives -90.
    /// </summary>
    public float VecToAngle(Vector2 inputVec) {
        return Mathf.Atan2(inputVec.x, inputVec.y) * Mathf.Rad2Deg;
    }
    /// <summary>
    /// Tab toggles the inventory panel, Q and E cycle the selection and Space uses the selected
    /// item. During combat this works only on the player's turn and lists combatInventory instead
    /// of the full inventory.
    /// </summary>
    void playerUseInventory() {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // During combat Tab is ignored when it is not the player's turn, so the panel can be
            // neither opened nor closed then.
            if (isInCombat)
            {
                if (!combatTurn)
                {
                    return;
                }
            }
            inventoryOpen = !inventoryOpen;
            UISettings.SetActiveRecursively(UISettings.UIScript.inventoryUI, inventoryOpen);
            // During combat the spell panel and the inventory panel are shown alternately.
            if (isInCombat)
            {
                UISettings.SetActiveRecursively(UISettings.UIScript.spellUI, !inventoryOpen);
            }

            //set
            if (inventoryOpen)
            {
                if (isInCombat)
                {
                    combatInventory.Clear();
                    combatInventory = new List<Item>(thisInventory.combatInventory());
                    if (combatInventory.Count == 0)
                    {
                        UISettings.UIScript.inventoryLabel.text = "Empty";
                        UISettings.UIScript.inventoryLabelStats.text = string.Empty;
                    }
                    else
                    {
                        // Opening always selects the first item; the label written here is
                        // replaced later in the same call by the 1-based version below.
                        inventoryID = 0;
                        selectedItem = combatInventory[inventoryID];
                        UISettings.UIScript.inventoryLabel.text = inventoryID.ToString() + ". " + selectedItem.itemName;
                    }
                }
                else
                {
                    if (thisInventory.myInventory.Count == 0)
                    {
                        UISettings.UIScript.inventoryLabel.text = "Empty";
                        UISettings.UIScript.inventoryLabelStats.text = string.Empty;
                    }
                    else
                    {
                        inventoryID = 0;
                        selectedItem = thisInventory.myInventory[inventoryID];
                        UISettings.UIScript.inventoryLabel.text = inventoryID.ToString() + ". " + selectedItem.itemName;
                    }
                }
            }
        }
        if (inventoryOpen)
        {
            if (isInCombat)
            {
                if (combatTurn)
                {
                    if (combatInventory.Count > 1)
                    {
                        if (Input.GetKeyDown(KeyCode.Q))
                        {
                            // Mathf.Repeat wraps the index: with three items, Q from 0 gives 2 and
                            // E from 2 gives 0. Cycling is skipped when there is at most one item.
                            inventoryID = (int)Mathf.Repeat(inventoryID - 1, combatInventory.Count);
                        }
                        if (Input.GetKeyDown(KeyCode.E))
                        {
                            inventoryID = (int)Mathf.Repeat(inventoryID + 1, combatInventory.Count);
                        }
                    }
                    if (combatInventory.Count != 0)
                    {
                        selectedItem = combatInventory[inventoryID];
                        UISettings.UIScript.inventoryLabel.text = (inventoryID + 1).ToString() + ". " + selectedItem.itemName;
                        if (selectedItem.amount > 1)
                        {
                            UISettings.UIScript.inventoryLabel.text += " (" + selectedItem.amount.ToString() + "x)";
                        }
                        if (selectedItem.equipped)
                        {
                            UISettings.UIScript.inventoryLabel.text += " [equipped]";
                        }
                        UISettings.UIScript.inventoryLabelStats.text = "Str: " + selectedItem.equipStrength.ToString(".##") + "Mag: " + selectedItem.equipMagic.ToString(".##") + "Def: " + selectedItem.equipDefense.ToString(".##");
                        // Space sets attackType to 3, which blocks movement until the null-effect
                        // coroutine resets it after itemDelay. A true result from UseItem moves
                        // the selection back to the first item, and the snapshot is rebuilt so
                        // later frames index the updated list.
                        if (Input.GetKeyDown(KeyCode.Space))
                        {
                            settings.attackType = 3;
                            StartCoroutine(doAttackPlayer(null, settings.itemDelay, "Spell",true));
                            if (thisInventory.UseItem(selectedItem, myScript) == true)
                            {
                                inventoryID = 0;
                            }
                            combatInventory.Clear();
                            combatInventory = new List<Item>(thisInventory.combatInventory());
                            if (combatInventory.Count == 0)
                            {
                                UISettings.UIScript.inventoryLabel.text = "Empty";
                                UISettings.UIScript.inventoryLabelStats.text = string.Empty;
                            }
                        }
                    }
                }
            }
            else
            {
                if (thisInventory.myInventory.Count > 1)
                {
                    if (Input.GetKeyDown(KeyCode.Q))
                    {
                        inventoryID = (int)Mathf.Repeat(inventoryID - 1, thisInventory.myInventory.Count);
                    }
                    if (Input.GetKeyDown(KeyCode.E))
                    {
                        inventoryID = (int)Mathf.Repeat(inventoryID + 1, thisInventory.myInventory.Count);
                    }
                }
                if (thisInventory.myInventory.Count != 0)
                {
                    selectedItem = thisInventory.myInventory[inventoryID];
                    UISettings.UIScript.inventoryLabel.text = (inventoryID + 1).ToString() + ". " + selectedItem.itemName;
                    if (selectedItem.amount > 1)
                    {
                        UISettings.UIScript.inventoryLabel.text += " (" + selectedItem.amount.ToString() + "x)";
                    }
                    if (selectedItem.equipped)
                    {
                        UISettings.UIScript.inventoryLabel.text += " [equipped]";
                    }
                    UISettings.UIScript.inventoryLabelStats.text = "Str: " + selectedItem.equipStrength.ToString(".##") + "\nMag: " + selectedItem.equipMagic.ToString(".##") + "\nDef: " + selectedItem.equipDefense.ToString(".##");
                    if (Input.GetKeyDown(KeyCode.Space))
                    {
                        //goto aim state
                        settings.attackType = 3;
                        StartCoroutine(doAttackPlayer(null, settings.itemDelay, "Spell",false));

                        // Outside combat myInventory is read directly each frame, so no snapshot
                        // has to be rebuilt after use.
                        if (thisInventory.UseItem(selectedItem, myScript) == true)
                        {
                            inventoryID = 0;
                        }
                        if (thisInventory.myInventory.Count == 0)
                        {
                            UISettings.UIScript.inventoryLabel.text = "Empty";
                            UISettings.UIScript.inventoryLabelStats.text = string.Empty;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// O toggles the stats panel; while it is open the label is rewritten each frame from
    /// playerAI's totals, where ".##" gives up to two decimals and "#." a whole number.
    /// </summary>
    void playerOpenStats()
    {
        if (Input.GetKeyDown(KeyCode.O))
        {
            statsOpen = !statsOpen;
            UISettings.SetActiveRecursively(UISettings.UIScript.statsUI, statsOpen);
        }
        if (statsOpen)
        {
            //Stats label str: mag: def:
            UISettings.UIScript.statsLabel.text = "Str: " + (playerAI.settings.Attack + playerAI.settings.AttackBonus).ToString(".##") + "\nMag: " + (playerAI.settings.Magic + playerAI.settings.MagicBonus).ToString(".##") + "\nDef: " + (playerAI.settings.Defense + playerAI.settings.DefenseBonus).ToString(".##") + "\nHealth: " + playerAI.settings.Health.ToString("#.") + "/" + playerAI.settings.curMaxHealth.ToString("#.") + "\nLevel: " + playerAI.settings.Level.ToString("#.");
        }
    }

    /// <summary>
    /// Inventory and stats input always run first. On the player's combat turn, with no attack or
    /// item use in progress and the panel closed, left click starts a melee, right click casts the
    /// selected spell, Q and E choose the spell, and otherwise the player may move. Off turn the
    /// player is held still, and outside combat the level music plays and movement is free.
    /// </summary>
    void CombatBehaviourPlayer() {

        playerUseInventory();
        playerOpenStats();

        if (isInCombat) {
            if (combatTurn) {
                MusicManager.setSongVolume(2, 1.0f);
                if (settings.attackType != 0) {
                    return;
                }

                // Returning while the panel is open keeps Q and E for item browsing instead of
                // spell cycling.
                if (inventoryOpen) {
                    return;
                }
                if (Input.GetMouseButtonDown(0)) {
                    settings.attackType = 1;
                    // Melee always uses combatFX[0] with meleeDelay and meleeRange.
                    StartCoroutine(doAttackPlayer(settings.combatFX[settings.attackType - 1], settings.meleeDelay, "Attack",false));
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Q))
                {
                    // selectedSpell wraps from 0 up to combatFX.Length - 1, and the spell effect
                    // is combatFX[selectedSpell + 1], so index 0 stays reserved for melee.
                    // Example: with four effects, Q from 0 gives 2, which selects combatFX[3].
                    settings.selectedSpell = (Mathf.Repeat(settings.selectedSpell - 1.0f, (settings.combatFX.Length - 1f)));
                }
                if (Input.GetKeyDown(KeyCode.E))
                {
                    settings.selectedSpell = (Mathf.Repeat(settings.selectedSpell + 1.0f, (settings.combatFX.Length - 1f)));
                }


                // namesFX is indexed the same way as combatFX, offset one past the melee entry.
                UISettings.UIScript.spellLabel.text = settings.namesFX[((int)settings.selectedSpell) + 1];

                if (Input.GetMouseButtonDown(1)) {
                    settings.attackType = 2;
                    StartCoroutine(doAttackPlayer(settings.combatFX[(Mathf.FloorToInt(settings.selectedSpell + 1f))], settings.spellDelay, "Spell",true));
                    return;
                }
                doPlayerMovement();
            }
        } else {
            MusicManager.setSongVolume(levelLoadScript.levelTypeMusic, 1.0f);
            doPlayerMovement();
            
        }
        if (isInCombat) {
            if (!combatTurn) {
                // Off the player's turn, music track 2 keeps playing and the movement animation is
                // forced off.
                MusicManager.setSongVolume(2, 1.0f);
                anim.SetBool("Movement", false);
            }
        }
    }

    /// <summary>
    /// Enemy attack with the same timing as doAttackPlayer. If it is still this enemy's turn and a
    /// player exists, it then spawns combatFX[attack - 1] at the player and subtracts damage from
    /// playerAI. Attack 1 is melee using Attack; 2 and above are spells using Magic and the
    /// effect's MagicAttackDamage.
    /// </summary>
    IEnumerator doAttack(int attack, float delay, string animType) {

        if (anim) {
            anim.SetBool("Movement", false);
        }

        if (anim) {
            anim.SetBool(animType, true);
        }

        yield return new WaitForSeconds(delay);

        if (anim) {
            anim.SetBool(animType, false);
        }
        settings.attackType = 0;

        if (!combatTurn) {
            yield break;
        }

        if (!player) {
            yield break;
        }

        GameObject particle = (GameObject)Instantiate(settings.combatFX[attack - 1], player.transform.position, Quaternion.identity);
        ParticleSystem partSys = particle.GetComponentInChildren<ParticleSystem>();
        Destroy(particle, partSys.duration + partSys.startLifetime);
        if (attack == 1) {
            playerAI.settings.Health -= attackDamage(settings.Level, settings.Attack + settings.AttackBonus, playerAI.settings.Defense + playerAI.settings.DefenseBonus);
        } else if (attack >= 2) {
            float MagicDamage = 1.0f;
            if (particle)
            {
                spellDamageFX sdf = particle.GetComponent<spellDamageFX>();
                if (sdf)
                {
                    MagicDamage = sdf.MagicAttackDamage;
                }
            }
            playerAI.settings.Health -= attackDamage((settings.Level * MagicDamage), settings.Magic + settings.MagicBonus, playerAI.settings.Defense + playerAI.settings.DefenseBonus);
        }
    }

    /// <summary>
    /// On its turn the enemy picks melee or spell when attackType is 0, then moves into position
    /// and starts the attack; off turn it stands still. Every frame, turn or not, moving beyond
    /// fleeRadius ends combat and removes it from combatManager.
    /// </summary>
    void CombatBehaviour() {
        if (player == null) {
            mode = AIMode.Idle;
            return;
        }
        if (combatTurn) {
            if (settings.attackType == 0) {
                // Random.Range with ints excludes the maximum, so this picks 1 or 2 with equal
                // odds; an enemy with a single effect always uses melee.
                if (settings.combatFX.Length == 1) {
                    settings.attackType = 1;
                } else {
                    settings.attackType = UnityEngine.Random.Range(1, 3);
                }
            }
            //MOVEMENT
            if (settings.attackType == 1) {
                // Walks straight at the player until within meleeRange, then attacks.
                if (Vector3.Distance(player.transform.position, movementTransform.position) > settings.meleeRange) {
                    if (anim) {
                        anim.SetBool("Movement", true);
                    }
                    MoveToPos = player.transform.position;
                    controller.Move(((new Vector3(MoveToPos.x, movementTransform.position.y, MoveToPos.z) - movementTransform.position).normalized) * (settings.characterSpeed * Time.deltaTime));
                } else {
                    //Perform melee
                    StartCoroutine(doAttack(settings.attackType, settings.meleeDelay, "Attack"));
                    // -1 matches neither the selection check nor either movement branch, so the
                    // enemy stands until doAttack resets attackType to 0 after meleeDelay.
                    settings.attackType = -1;
                }
            } else if (settings.attackType == 2) {
                // Keeps distance within a one-unit band below spellRange: with spellRange 8, at 5
                // units it backs away, at 10 it approaches, and between 7 and 8 it casts.
                if (Vector3.Distance(player.transform.position, movementTransform.position) < settings.spellRange - 1f) {
                    if (anim) {
                        anim.SetBool("Movement", true);
                    }
                    MoveToPos = player.transform.position;
                    controller.Move(((new Vector3(MoveToPos.x, movementTransform.position.y, MoveToPos.z) - movementTransform.position).normalized) * (-settings.characterSpeed * Time.deltaTime));
                } else if (Vector3.Distance(player.transform.position, movementTransform.position) > settings.spellRange) {
                    if (anim) {
                        anim.SetBool("Movement", true);
                    }
                    MoveToPos = player.transform.position;
                    controller.Move(((new Vector3(MoveToPos.x, movementTransform.position.y, MoveToPos.z) - movementTransform.position).normalized) * (settings.characterSpeed * Time.deltaTime));
                } else {
                    //Perform spell attack
                        
                        settings.selectedSpell = UnityEngine.Random.Range(1f, settings.combatFX.Length) + 1;
                        // Random.Range with floats includes both ends, so selectedSpell is at
                        // least 2 and the floored value passed to doAttack always selects a spell
                        // rather than melee.
                        StartCoroutine(doAttack(Mathf.FloorToInt(settings.selectedSpell), settings.spellDelay, "Spell"));
                        settings.attackType = -1;
                }
            }
            // Faces MoveToPos, the player's position from the most recent frame that moved toward
            // or away from them.
            targetRotation = Quaternion.LookRotation(new Vector3(MoveToPos.x, 0, MoveToPos.z) - new Vector3(movementTransform.position.x, 0, movementTransform.position.z));
            movementTransform.rotation = Quaternion.Slerp(movementTransform.rotation, targetRotation, 3.0f * Time.deltaTime);
        } else {
            if (anim) {
                anim.SetBool("Movement", false);
            }
        }
        // Beyond fleeRadius, combat ends: marker 0 is shown and the enemy is removed from
        // combatManager.
        if (Vector3.Distance(player.transform.position, movementTransform.position) > fleeRadius) {
            mode = AIMode.Idle;
            setNewAIState(alertStates[0]);
            combatManager.RemoveFromAIList(myScript);
        }
    }

    /// <summary>
    /// Chases the player while they are inside the view cone, at any distance, and enters Combat
    /// once closer than combatRadius. If the player has been out of view for longer than
    /// returnIdleTime or is beyond fleeRadius, the enemy returns to Idle with a new wander target.
    /// </summary>
    void AlertBehaviour() {
        if (player == null) {
            mode = AIMode.Idle;
            return;
        }
        if (Vector3.Angle(movementTransform.forward, new Vector3(player.transform.position.x, 0.0f, player.transform.position.z) - new Vector3(movementTransform.position.x, 0.0f, movementTransform.position.z)) < viewAngle) {
            if (anim) {
                anim.SetBool("Movement", true);
            }
            lastSpottedPlayerTime = Time.timeSinceLevelLoad;
            MoveToPos = player.transform.position;
            controller.Move(((new Vector3(MoveToPos.x, movementTransform.position.y, MoveToPos.z) - movementTransform.position).normalized) * (settings.characterSpeed * Time.deltaTime));
            if (Vector3.Distance(player.transform.position, movementTransform.position) < combatRadius) {
                mode = AIMode.Combat;
                setNewAIState(alertStates[2]);
                // Registering in combatEnemies makes this enemy a target for the player's attacks
                // in returnAIInPlayerView.
                combatManager.combatEnemies.Add(myScript);
                combatManager.InstigateCombat();
            }
        }
        // Outside the cone, MoveToPos keeps the last seen position, so the enemy keeps turning
        // toward it, more slowly than in Idle or Combat.
        targetRotation = Quaternion.LookRotation(new Vector3(MoveToPos.x, 0, MoveToPos.z) - new Vector3(movementTransform.position.x, 0, movementTransform.position.z));
        movementTransform.rotation = Quaternion.Slerp(movementTransform.rotation, targetRotation, 1.0f * Time.deltaTime);
        // timeSinceLevelLoad only grows, so the absolute difference is the time since the player
        // was last seen.
        if ((Mathf.Abs(lastSpottedPlayerTime - Time.timeSinceLevelLoad) > returnIdleTime) || (Vector3.Distance(player.transform.position, movementTransform.position) > fleeRadius)) {
            if (anim) {
                anim.SetBool("Movement", false);
            }
            // Resetting the wait timer makes Idle count waitDelay from this moment.
            lastWaitedDelayTime = Time.timeSinceLevelLoad;
            mode = AIMode.Idle;
            setNewAIState(alertStates[0]);
            MoveToPos = movementTransform.position + UnityEngine.Random.insideUnitSphere * randomMoveRadius;
            // Clamps the wander target's x to 0 through levelWidth - 1 and z to 0 through
            // levelDepth - 1 so it stays on the generated terrain.
            MoveToPos = new Vector3(Mathf.Clamp(MoveToPos.x, 0, generateTerrain.terrainScript.levelWidth - 1), MoveToPos.y, Mathf.Clamp(MoveToPos.z, 0, generateTerrain.terrainScript.levelDepth - 1));
        }
    }

    /// <summary>
    /// Static reference to the player's AI, set in the player's Start; enemy attacks and the stats
    /// panel read the player's settings through it.
    /// </summary>
    [HideInInspector]
    public static AI playerAI = null;

    /// <summary>
    /// Wanders between random targets, standing waitDelay seconds at each, and switches to Alert
    /// when the player is in the view cone and within alertRadius.
    /// </summary>
    void IdleBehaviour() {
        // Casts from half a unit above the feet to a point one unit ahead toward the target,
        // against a fixed layer mask. On a hit the target becomes the current position, so the
        // character counts as arrived and waits.
        if (Physics.Linecast(movementTransform.position + new Vector3(0, .5f, 0), movementTransform.position + ((new Vector3(MoveToPos.x, movementTransform.position.y, MoveToPos.z) - movementTransform.position).normalized) + new Vector3(0, .5f, 0), -769)) {
            MoveToPos = movementTransform.position; //Grounds the ai when it hits elevation
        }
        //Perform Wait...
        if (Vector3.Distance(new Vector3(MoveToPos.x, 0.0f, MoveToPos.z), new Vector3(gameObject.transform.position.x, 0.0f, gameObject.transform.position.z)) < idleArriveDist) {
            if (anim) {
                anim.SetBool("Movement", false);
            }
            // lastWaitedDelayTime was last set on the final walking frame, so this waits waitDelay
            // seconds after arrival before drawing a new point.
            if (Mathf.Abs(lastWaitedDelayTime - Time.timeSinceLevelLoad) > waitDelay) {
                MoveToPos = gameObject.transform.position + UnityEngine.Random.insideUnitSphere * randomMoveRadius;
                MoveToPos = new Vector3(Mathf.Clamp(MoveToPos.x, 0, generateTerrain.terrainScript.levelWidth - 1), MoveToPos.y, Mathf.Clamp(MoveToPos.z, 0, generateTerrain.terrainScript.levelDepth - 1));
            }
        } else { 
            if (anim) {
                anim.SetBool("Movement", true);
            }
            controller.Move(((new Vector3(MoveToPos.x, movementTransform.position.y, MoveToPos.z) - movementTransform.position).normalized) * (settings.characterSpeed * Time.deltaTime));
            targetRotation = Quaternion.LookRotation(new Vector3(MoveToPos.x, 0.0f, MoveToPos.z) - new Vector3(movementTransform.position.x, 0.0f, movementTransform.position.z));
            movementTransform.rotation = Quaternion.Slerp(movementTransform.rotation, targetRotation, 3.0f * Time.deltaTime);
            lastWaitedDelayTime = Time.timeSinceLevelLoad;
        }
        //------------------ MUST BE DONE AFTER FOR IDLE SWITCH TO OTHER STATE
        
        if (player == null) {
            mode = AIMode.Idle;
            return;
        }

        // Detection uses the facing the walking code just updated, so the cone turns with the
        // character.
        if (Vector3.Angle(movementTransform.forward, new Vector3(player.transform.position.x, 0.0f, player.transform.position.z) - new Vector3(movementTransform.position.x, 0.0f, movementTransform.position.z)) < viewAngle) {
            if (Vector3.Distance(player.transform.position, movementTransform.position) < alertRadius) {
                    mode = AIMode.Alert;
                    setNewAIState(alertStates[1]);
            }
        }
    }

    /// <summary>
    /// Draws editor gizmos for enemies according to their current mode; the player draws nothing.
    /// </summary>
    void OnDrawGizmos() {
        // The editor draws gizmos before Start has cached the transform.
        movementTransform = transform;
        if (isPlayer) {
            return;
        }
        // Idle shows the alert radius, a line to the wander target and a debug line along the
        // obstacle check.
        if (mode == AIMode.Idle) {
            Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.25f);
                Gizmos.DrawSphere(movementTransform.position, alertRadius);
                Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 1.0f);
                Gizmos.DrawLine(movementTransform.position, new Vector3(MoveToPos.x, movementTransform.position.y, MoveToPos.z));
                Gizmos.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                Debug.DrawLine(movementTransform.position + new Vector3(0, .5f, 0), movementTransform.position + ((new Vector3(MoveToPos.x, movementTransform.position.y + .5f, MoveToPos.z) - movementTransform.position).normalized));

        }
        // Alert shows the combat radius in red and the flee radius in yellow; Combat shows only
        // the flee radius.
        if (mode == AIMode.Alert) {
            Gizmos.color = new Color(1.0f, 0, 0, 0.5f);
            Gizmos.DrawSphere(movementTransform.position, combatRadius);
            Gizmos.color = new Color(1.0f, 1.0f, 0, 0.25f);
            Gizmos.DrawSphere(movementTransform.position, fleeRadius);
        }
        if (mode == AIMode.Combat) {
            Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.25f);
            Gizmos.DrawSphere(movementTransform.position, fleeRadius);
        }
    }
}
