/*
 * Pushes typed shader parameters onto a per-object copy of the material of a tk2d sprite or text
 * mesh on the same object, and rebuilds that copy when the preset, sprite or font changes. Params
 * change through SetParam or the CustomParam property setters, which raise Dirty, and raising
 * Dirty also enables the component so LateUpdate runs. LateUpdate merges these params with those
 * of the active preset and writes only the values that differ from a cache of what it last wrote.
 * Clearing Dirty at the end turns the component off unless a time value must be fed each frame.
 */
using UnityEngine;
using System.Collections.Generic;
using TaldaRio.Extensions;

[ExecuteInEditMode]
public class CustomShader : MonoBehaviour
{
    /// <summary>
    /// Selects which one of the CustomParam value fields is live and which Material setter
    /// LateUpdate uses for it.
    /// </summary>
    public enum ParamType{ Float, Color, Int, Texture, TextureOffset, TextureScale, Vector, Matrix, Buffer }
    /// <summary>
    /// Property names fed each LateUpdate with Time.time and Time.realtimeSinceStartup, when
    /// EnableTime or EnableRealTime is set and the material declares the property.
    /// </summary>
    public static string TIME_PARAM_NAME = "_TimeValue";
    public static string REAL_TIME_PARAM_NAME = "_RealTimeValue";
    
    [System.Serializable]
    public class CustomParam{
        public string Name;
        [SerializeField]
        private ParamType Type;
        [SerializeField]
        private float _Float;
        [SerializeField]
        private Color _Color;
        [SerializeField]
        private int _Int;
        [SerializeField]
        private Texture _Texture;
        [SerializeField]
        private Vector2 _TextureOffset;
        [SerializeField]
        private Vector2 _TextureScale;
        [SerializeField]
        private Vector4 _Vector;
        [SerializeField]
        private Matrix4x4 _Matrix;
        [SerializeField]
        private ComputeBuffer _Buffer;
        
        [System.NonSerialized]
        public CustomShader Owner;

        /// <summary>
        /// Unboxes value by Type. Float and Int go through Convert, so numeric boxes of another
        /// type are accepted, and Convert.ToInt32 rounds half to even: 2.5 becomes 2 and 3.5
        /// becomes 4. Every other type is a direct cast and throws if the box holds a different
        /// type, such as a Vector3 for Vector. A null box also throws for the value types.
        /// </summary>
        public CustomParam(string name, ParamType type, object value){
            Name = name;
            Type = type;
            switch(Type) {
                case ParamType.Float:
                    _Float = (float) System.Convert.ToDouble(value);
                break;
                case ParamType.Color:
                    _Color = (Color) value;
                break;
                case ParamType.Int:
                    _Int = System.Convert.ToInt32(value);
                break;
                case ParamType.Texture:
                    _Texture = (Texture) value;
                break;
                case ParamType.TextureOffset:
                    _TextureOffset = (Vector2) value;
                break;
                case ParamType.TextureScale:
                    _TextureScale = (Vector2) value;
                break;
                case ParamType.Vector:
                    _Vector = (Vector4) value;
                break;
                case ParamType.Matrix:
                    _Matrix = (Matrix4x4) value;
                break;
                case ParamType.Buffer:
                    _Buffer = (ComputeBuffer) value;
                break;
            }
        }
        /// <summary>
        /// Copies name, type and every value but not Owner, so the copy raises no Dirty flag;
        /// LateUpdate uses such copies as its cache.
        /// </summary>
        public CustomParam(CustomParam p){
            Name = p.Name;
            FillFrom(p);
        }
        
        /** PUBLIC ACCESSORS **/
        public float FloatVal{
            get { return _Float; }
            // Setting through the property passes checkForDirty true, so a real change re-enables
            // the owner.
            set { SetFloatVal(value, true); }
        }
        /// <summary>
        /// Each setter does nothing when the value is unchanged. Only with checkForDirty true and
        /// an Owner set does it raise Owner.Dirty. A call with the default false changes the value
        /// without waking the owner, and the value is still written on the next dirty pass because
        /// it then differs from the cache.
        /// </summary>
        public void SetFloatVal(float value, bool checkForDirty = false){
            if(_Float == value)
                return;
            _Float = value;
            if(Owner != null) {
                if(checkForDirty)
                    Owner.Dirty = true;
            }
        }
        public Color ColorVal{
            get { return _Color; }
            set { SetColorVal(value, true); }
        }
        public void SetColorVal(Color value, bool checkForDirty = false){
            if(_Color == value)
                return;
            _Color = value;
            if(Owner != null) {
                if(checkForDirty)
                    Owner.Dirty = true;
            }
        }
        public int IntVal{
            get { return _Int; }
            set { SetIntVal(value, true); }
        }
        public void SetIntVal(int value, bool checkForDirty = false){
            if(_Int == value)
                return;
            _Int = value;
            if(Owner != null) {
                if(checkForDirty)
                    Owner.Dirty = true;
            }
        }
        public Texture TextureVal{
            get { return _Texture; }
            set { SetTextureVal(value, true); }
        }
        public void SetTextureVal(Texture value, bool checkForDirty = false){
            if(_Texture == value)
                return;
            _Texture = value;
            if(Owner != null) {
                if(checkForDirty)
                    Owner.Dirty = true;
            }
        }
        public Vector2 TextureOffsetVal{
            get { return _TextureOffset; }
            set { SetTextureOffsetVal(value, true); }
        }
        public void SetTextureOffsetVal(Vector2 value, bool checkForDirty = false){
            if(_TextureOffset == value)
                return;
            _TextureOffset = value;
            if(Owner != null) {
                if(checkForDirty)
                    Owner.Dirty = true;
            }
        }
        public Vector2 TextureScaleVal{
            get { return _TextureScale; }
            set { SetTextureScaleVal(value, true); }
        }
        public void SetTextureScaleVal(Vector2 value, bool checkForDirty = false){
            if(_TextureScale == value)
                return;
            _TextureScale = value;
            if(Owner != null) {
                if(checkForDirty)
                    Owner.Dirty = true;
            }
        }
        public Vector4 VectorVal{
            get { return _Vector; }
            set { SetVectorVal(value, true); }
        }
        public void SetVectorVal(Vector4 value, bool checkForDirty = false){
            if(_Vector == value)
                return;
            _Vector = value;
            if(Owner != null) {
                if(checkForDirty)
                    Owner.Dirty = true;
            }
        }
        public Matrix4x4 MatrixVal{
            get { return _Matrix; }
            set { SetMatrixVal(value, true); }
        }
        public void SetMatrixVal(Matrix4x4 value, bool checkForDirty = false){
            if(_Matrix == value)
                return;
            _Matrix = value;
            if(Owner != null) {
                if(checkForDirty)
                    Owner.Dirty = true;
            }
        }
        public ComputeBuffer BufferVal{
            get { return _Buffer; }
            set { SetComputeBufferVal(value, true); }
        }
        public void SetComputeBufferVal(ComputeBuffer value, bool checkForDirty = false){
            // Buffers are compared by reference, so a different ComputeBuffer object counts as a
            // change even if it holds the same data.
            if(ReferenceEquals(_Buffer, value))
                return;
            _Buffer = value;
            if(Owner != null) {
                if(checkForDirty)
                    Owner.Dirty = true;
            }
        }
        
        /// <summary>
        /// With justName true this matches on name and type only, which is how SetParam finds the
        /// entry to overwrite, so a same-named param of another type is no match. Otherwise it also
        /// compares the live value: buffers by reference, textures with Unity object equality, the
        /// rest with Equals. A null p is never equal.
        /// </summary>
        public bool Equals(CustomParam p, bool justName = false){
            if(ReferenceEquals(p, null))
                return false;
            if(Type != p.Type || !Name.Equals(p.Name)) return false;
            if(justName) return true;
            
            switch(Type) {
                case ParamType.Buffer:
                return ReferenceEquals(_Buffer, p._Buffer);
                case ParamType.Color:
                return _Color.Equals(p._Color);
                case ParamType.Float:
                return _Float.Equals(p._Float);
                case ParamType.Int:
                return _Int.Equals(p._Int);
                case ParamType.Matrix:
                return _Matrix.Equals(p._Matrix);
                case ParamType.Texture:
                return _Texture == p._Texture;
                case ParamType.TextureOffset:
                return _TextureOffset.Equals(p._TextureOffset);
                case ParamType.TextureScale:
                return _TextureScale.Equals(p._TextureScale);
                case ParamType.Vector:
                return _Vector.Equals(p._Vector);
            }            
            // Reached only for a Type outside the enum's named values.
            return true;
        }
        /// <summary>
        /// Overwrites the type and all value slots but keeps this Name and Owner, so a matched
        /// entry stays bound to its component.
        /// </summary>
        public void FillFrom(CustomParam p){
            this.Type = p.Type;
            this._Float = p._Float;
            this._Color = p._Color;
            this._Int = p._Int;
            this._Texture = p._Texture;
            this._TextureOffset = p._TextureOffset;
            this._TextureScale = p._TextureScale;
            this._Vector = p._Vector;
            this._Matrix = p._Matrix;
            this._Buffer = p._Buffer;
        }
        public ParamType GetParamType(){
            return Type;
        }
    }
    
    public System.Action<Material> OnUpdate;
    
    public bool EnableTime = false;
    public bool EnableRealTime = false;
    /// <summary>
    /// Params set on this component; when a name clashes, these win over the preset's params in
    /// LateUpdate.
    /// </summary>
    public List<CustomParam> Params = new List<CustomParam>();
    
    /// <summary>
    /// Copies of the values last written to CurrentMaterial, found by Name. It is cleared when a
    /// new material is cloned so that every param is written again.
    /// </summary>
    private List<CustomParam> _Params = new List<CustomParam>();
    private bool dirty;
    public bool Dirty{
        get { return dirty; }
        set {
            dirty = value;
            // Setting the flag also sets enabled. For example, Dirty false with both time flags
            // off disables the component, so LateUpdate stops until something sets Dirty true
            // again.
            enabled = dirty || EnableTime || EnableRealTime;
        }
    }
    
    public TaldaRio.ShaderPreset Preset;
    /// <summary>
    /// Preset last applied by LateUpdate. It is compared with Preset by name to spot a change, so a
    /// different preset with the same name is not picked up.
    /// </summary>
    [System.NonSerialized]
    private TaldaRio.ShaderPreset preset;
    
    public Shader Shader;

    /// <summary>
    /// Material the renderer uses: either a clone made here, or the sprite's own material when the
    /// preset asks for the default shader.
    /// </summary>
    [System.NonSerialized]
    public Material CurrentMaterial;
    
    /// <summary>
    /// Sprite and font names seen in the last LateUpdate; a different name triggers a material
    /// rebuild.
    /// </summary>
    private string cachedSpriteName;
    private string cachedFontName;
    
    /// <summary>
    /// True only when CurrentMaterial was instantiated here and so must be destroyed here; borrowed
    /// materials are left alone.
    /// </summary>
    private bool materialCloned = false;
    
    private tk2dBaseSprite sprite;
    private tk2dTextMesh text;
    
    private void Awake(){
        sprite = gameObject.GetComponent<tk2dBaseSprite>();
        text = gameObject.GetComponent<tk2dTextMesh>();
        
        // Starts dirty so that the first LateUpdate builds the material and writes every param.
        Dirty = true;
    }
    
    private void CleanupRefs(){
        RefreshMaterial();
    }

    /// <summary>
    /// Returns the material of the current sprite definition, else the font's, else null. The
    /// result is the shared material, not a copy.
    /// </summary>
    private Material GetDefaultShader(){
        if(sprite != null && sprite.Collection != null && sprite.Collection.inst != null)
            return sprite.Collection.inst.spriteDefinitions[sprite.spriteId].materialInst;
        else if(text != null && text.font != null)
            return text.font.materialInst;
        return null;
    }

    private void OnDestroy(){
        CleanupRefs();
    }
    
    /// <summary>
    /// Destroys the material only if it was cloned here, using DestroyImmediate outside play mode
    /// where Destroy cannot be used. It then clears the reference so that the next LateUpdate
    /// builds a fresh one.
    /// </summary>
    public void RefreshMaterial(){
        if(CurrentMaterial && materialCloned) {
            if(Application.isPlaying)
                Destroy(CurrentMaterial);
            else
                DestroyImmediate(CurrentMaterial);
        }
        CurrentMaterial = null;
    }
    /// <summary>
    /// Compares by reference. Setting Dirty re-enables the component so LateUpdate can notice the
    /// new preset.
    /// </summary>
    public void SetPreset(TaldaRio.ShaderPreset newPreset){
        if(Preset != newPreset){
            Preset = newPreset;
            Dirty = true;
        }
    }
    
    /// <summary>
    /// Always marks dirty. If an entry with the same name and type exists, its values are
    /// overwritten and that entry is returned instead of param, so callers should keep the returned
    /// object. Otherwise param itself is added. Either way, the returned entry's Owner is this
    /// component.
    /// </summary>
    public CustomParam SetParam(CustomParam param){
        Dirty = true;
        foreach(CustomParam p in Params){
            if(param.Equals(p, true)){
                p.FillFrom(param);
                p.Owner = this;
                return p;
            }            
        }
        param.Owner = this;
        Params.Add(param);
        return param;
    }
    
    /// <summary>
    /// Both lookups match on name only and stop at the first match, whatever its type.
    /// </summary>
    public bool HasParam(string name){
        foreach(CustomParam p in Params){
            if(p.Name == name) return true;
        }
        return false;
    }
    public CustomParam GetParam(string name){
        foreach(CustomParam p in Params){
            if(p.Name == name) return p;
        }
        return null;
    }
    
    /// <summary>
    /// Takes the preset's shader; the caller then refreshes the material.
    /// </summary>
    private void SetupPreset(){
        preset = Preset;
        Shader = preset.PresetShader;
    }
    private void LateUpdate(){
        // Skips objects that are missing, inactive, or whose renderer no camera currently sees.
        var go = this.GetGameObjectSafe();
        if(go == null || (go.renderer != null && !go.renderer.isVisible) || !go.activeSelf || !go.activeInHierarchy)
            return;
        
        // Needs either a sprite showing a current sprite or a text mesh to take a material from.
        if(sprite == null || sprite.CurrentSprite == null){
            if(text == null) return;
        }
        
        // Shader Preset changed
        if(Preset == null && preset != null){
            // Preset removed: forget it and drop the material so the plain one is rebuilt.
            preset = null;
            RefreshMaterial();
        } else if(Preset != null){
            // New or differently named preset: take its shader and rebuild.
            if(preset == null || !preset.name.Equals(Preset.name)){
                SetupPreset();
                RefreshMaterial();
            }
        }

        // Sprite changed
        if(sprite != null && sprite.CurrentSprite != null && !sprite.CurrentSprite.name.Equals(cachedSpriteName)){
            cachedSpriteName = sprite.CurrentSprite.name;
            RefreshMaterial();
        }
        // Font changed
        if(text != null && text.font != null && !text.font.name.Equals(cachedFontName)){
            cachedFontName = text.font.name;
            RefreshMaterial();
        }
        
        if(CurrentMaterial == null)
        {
            // Make Sure Setup Dirty
            Dirty = true;
            
            // With the preset's UseDefaultShader, the sprite's own material is used as is. There
            // is no clone, and Shader is cleared so the parameter pass below is skipped. The
            // preset's vertex colour is applied to the sprite.
            if(preset != null && preset.UseDefaultShader && sprite != null){
                CurrentMaterial = GetDefaultShader();
                if(Application.isPlaying)
                    renderer.material = CurrentMaterial;
                else
                    renderer.sharedMaterial = CurrentMaterial;
                    
                Shader = null;
                sprite.color = preset.VertextColor;
                materialCloned = false;
            }
            else {
                // Otherwise the sprite definition's or font's material is cloned. With neither,
                // there is nothing to render with and the pass stops here.
                if(sprite != null && sprite.Collection != null)
                    CurrentMaterial = sprite.Collection.inst.spriteDefinitions[sprite.spriteId].materialInst;
                else if(text != null && text.font != null)
                    CurrentMaterial = text.font.materialInst;

                if(CurrentMaterial == null)
                    return;
                // The clone starts from the source values, so the cache is emptied to force every
                // param to be written again.
                _Params.Clear();
                
                CurrentMaterial = (Material) Instantiate(CurrentMaterial);
                // DontSave keeps the clone out of saved scenes and assets.
                CurrentMaterial.hideFlags = HideFlags.DontSave;
                materialCloned = true;
            
                if(Application.isPlaying)
                    renderer.material = CurrentMaterial;
                else
                    renderer.sharedMaterial = CurrentMaterial;
            }
        }
        
        // In the default-shader case there is no shader, so the method returns before Dirty is
        // cleared and the component stays enabled.
        if(Shader == null)
            return;
            
        if(Dirty){
            if(Shader) {
                // Assigns the shader only when its name differs, so an unchanged shader is not
                // reassigned on every dirty pass.
                if(!CurrentMaterial.shader || !CurrentMaterial.shader.name.Equals(Shader.name))
                    CurrentMaterial.shader = Shader;
            }
            
            List<CustomParam> currentParams = new List<CustomParam>();
            
            currentParams.AddRange(Params);
                
            // Adds the preset params whose names are not already taken. For example, own _Glow=2
            // plus preset _Glow=1 and _Tint gives _Glow=2 and _Tint.
            if(preset != null){
                for(int i = 0; i < preset.Params.Count; i++){
                    var param = preset.Params[i];
                    if(currentParams.FindIndex( x => x.Name.Equals(param.Name) ) == -1)
                        currentParams.Add( param );
                }
            }
            
            for(int i = 0; i < currentParams.Count; i++){
                var customParam = currentParams[i];
                
                // Checks the cache. A name not cached yet is added and written unconditionally. A
                // cached one is skipped when its value is equal or when the material has no
                // property of that name.
                int idx = _Params.FindIndex( x => x.Name == customParam.Name );
                if(idx == -1){
                    idx = _Params.Count;
                    _Params.Add( new CustomParam(customParam) );
                }
                else if(_Params[idx].Equals(customParam, false)) // Skip if not changed
                    continue;
                else if(!CurrentMaterial.HasProperty(customParam.Name)) // Skip if not mapped
                    continue;
                    
                // Binds the param to this component, including one taken from the preset, so later
                // setter calls on it raise Dirty here.
                customParam.Owner = this;
                
                // Writes the value to the material and mirrors it into the cache with
                // checkForDirty false.
                switch( customParam.GetParamType() ) {
                    case ParamType.Float:
                        CurrentMaterial.SetFloat(customParam.Name, customParam.FloatVal);
                        _Params[idx].SetFloatVal(customParam.FloatVal, false);
                        break;
                    case ParamType.Color:
                        CurrentMaterial.SetColor(customParam.Name, customParam.ColorVal);
                        _Params[idx].SetColorVal(customParam.ColorVal, false);
                        break;
                    case ParamType.Int:
                        CurrentMaterial.SetInt(customParam.Name, customParam.IntVal);
                        _Params[idx].SetIntVal(customParam.IntVal, false);
                        break;
                    case ParamType.Texture:
                        CurrentMaterial.SetTexture(customParam.Name, customParam.TextureVal);
                        _Params[idx].SetTextureVal(customParam.TextureVal, false);
                        break;
                    case ParamType.TextureOffset:
                        CurrentMaterial.SetTextureOffset(customParam.Name, customParam.TextureOffsetVal);
                        _Params[idx].SetTextureOffsetVal(customParam.TextureOffsetVal, false);
                        break;
                    case ParamType.TextureScale:
                        CurrentMaterial.SetTextureScale(customParam.Name, customParam.TextureScaleVal);
                        _Params[idx].SetTextureScaleVal(customParam.TextureScaleVal, false);
                        break;
                    case ParamType.Vector:
                        CurrentMaterial.SetVector(customParam.Name, customParam.VectorVal);
                        _Params[idx].SetVectorVal(customParam.VectorVal, false);
                        break;
                    case ParamType.Matrix:
                        CurrentMaterial.SetMatrix(customParam.Name, customParam.MatrixVal);
                        _Params[idx].SetMatrixVal(customParam.MatrixVal, false);
                        break;
                    case ParamType.Buffer:
                        CurrentMaterial.SetBuffer(customParam.Name, customParam.BufferVal);
                        _Params[idx].SetComputeBufferVal(customParam.BufferVal, false);
                        break;
                }
            }
        }
        
        // Time values are written on every pass, dirty or not.
        if(EnableTime && CurrentMaterial.HasProperty(TIME_PARAM_NAME))
            CurrentMaterial.SetFloat(TIME_PARAM_NAME, Time.time);
        if(EnableRealTime && CurrentMaterial.HasProperty(REAL_TIME_PARAM_NAME))
            CurrentMaterial.SetFloat(REAL_TIME_PARAM_NAME, Time.realtimeSinceStartup);
            
        // Via the Dirty setter, this disables the component unless a time flag is set.
        Dirty = false;
    }
}
