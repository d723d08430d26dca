using UnityEngine;

/// <summary>
/// Owns the cube's six panels and textures and delegates ad behaviour to the current ICubeMode.
/// </summary>
public class CubeManager : MonoBehaviour {
    
    private CubeSettings cubeSettings;
    private AdViewDetection viewDetection;

    // Initial textures for first display and if screenshot fails
    public Texture defaultFrontTexture;
    public Texture defaultSideTexture;
    public Texture defaultTopTexture;

    // Reference to each of the cube's panels
    public GameObject leftPanel;
    public GameObject rightPanel;
    public GameObject frontPanel;
    public GameObject backPanel;
    public GameObject topPanel;
    public GameObject bottomPanel;

    /// <summary>
    /// May be null until setCubeMode is called; StartCubeMode does not check it.
    /// </summary>
    public ICubeMode cubeMode;

    // Keep animator instance to enter
    public Animator myAnimator;
    
    // Use this for initialization
    void Start () {

        // Is default if cube is set to reward
        if (cubeSettings.isReward)
            frontPanel.GetComponent<MeshRenderer>().enabled = false;
    }
    
    /// <summary>
    /// References are fetched in Awake so Start, and other components' Start methods, can rely on
    /// them; CubeSettings sits on a parent object.
    /// </summary>
    void Awake() {
        myAnimator = GetComponent<Animator>();

        cubeSettings = GetComponentInParent<CubeSettings>();
        viewDetection = GetComponent<AdViewDetection>();
    }

    // Update is called once per frame
    void Update () {
        
    }

    /// <summary>
    /// Changes texture for specific panel of cube
    /// </summary>
    /// <param name="obj">The cubes panel that should be changed</param>
    /// <param name="newTexture">The texture to be set</param>
    public void ChangeTexture(GameObject obj, Texture newTexture) {
        obj.GetComponent<Renderer>().material.mainTexture = newTexture;
    }

    /// <summary>
    /// Changes all panels to the respctive given textures.
    /// </summary>
    /// <param name="front">Texture that is applied to the front- and backpanel</param>
    /// <param name="side">Texture that is applied to the side panels</param>
    /// <param name="top">Texture that is applied to the top- and underside</param>
    public void ChangeAllTextures(Texture front, Texture side, Texture top) {
        // Textures change only when all six panels are assigned; otherwise nothing changes, so the
        // cube never ends up half-updated.
        if ( frontPanel != null && backPanel != null && topPanel != null && bottomPanel != null && leftPanel != null  && rightPanel != null ) {
            ChangeTexture(frontPanel, front);
            // Opposite panels share a texture: front and back, left and right, top and bottom.
            ChangeTexture(backPanel, front);
            ChangeTexture(leftPanel, side);
            ChangeTexture(rightPanel, side);
            ChangeTexture(topPanel, top);
            ChangeTexture(bottomPanel, top);
        }
    }

    /// <summary>
    /// Loads the default textures for the cube 
    /// </summary>
    public void LoadDefaultCube() {
        ChangeAllTextures(defaultFrontTexture, defaultSideTexture, defaultTopTexture);
    }

    public void SetCubeVisible() {
    }

    /// <summary>
    /// Sets the current cube mode.
    /// </summary>
    /// <param name="cubeMode"></param>
    public void setCubeMode(ICubeMode cubeMode) {
        // Replacing the mode does not exit the previous one; call ExitCubeMode first if it is
        // running.
        this.cubeMode = cubeMode;
    }

    /// <summary>
    /// Exits the current cube mode, if any exists.
    /// </summary>
    public void ExitCubeMode() {
        if (cubeMode != null)
            cubeMode.Exit();
    }

    /// <summary>
    /// Starts the set cube mode. If the cube mode is already active, then this method does not do anything.
    /// </summary>
    public void StartCubeMode() {
        // We only want to start the cube mode if the cube mode is not already active, e.g. do not start
        // reward mode when video mode is already running, etc.
        if(cubeMode.IsActive() == false) { 
            // Enter runs before the front panel is shown; in reward mode Start hid that panel, and
            // this is the only place it is re-enabled.
            cubeMode.Enter();

            frontPanel.GetComponent<MeshRenderer>().enabled = true;
        }
    }

}
