/*
 * Client-side visuals for the world-tilt move. Initialize must run first: it loads the charge
 * material and passes the bundle to the finger-trail and dust helpers. Begin creates a tracking
 * object for a body, looks up its hand transforms and attaches finger trails tinted by skin. That
 * object stops itself once the body is gone or dead. Release spawns a flat shock disc that expands
 * from the impact, and GroundRing hands off one ring of rising earth whose radius grows with the
 * ring index. Begin, Release and GroundRing each do nothing when no network client is active.
 */
using RoR2; using System.Collections.Generic; using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using RaycastHit = UnityEngine.RaycastHit;
namespace WhitebeardVFX.Runtime
{
public sealed class WBWorldTiltVFX : MonoBehaviour
{
public static float FingerTrailWidth=.22f;
public static float FingerTrailLife=.35f,ShockDuration=.28f,ShockStrength=.3f,RockScale=.24f;
public static int GroundSamplesPerRing=12;
/// <summary>
/// Loaded once by Initialize. While it is missing, Release draws nothing.
/// </summary>
static Material material;
CharacterBody body; Transform left,right; WBWorldTiltFingers fingers;
MaterialPropertyBlock block; Color tint; float age;
public static void Initialize(AssetBundle bundle){WBWorldTiltFingers.Initialize(bundle);WBTiltDust.Initialize(bundle);material=bundle?bundle.LoadAsset<Material>("wbGuraCharge"):null;if(!material)Debug.LogWarning("[WB World Tilt] wbGuraCharge missing: hand/shock visuals disabled.");}
public static WBWorldTiltVFX Begin(CharacterBody owner)
{
// Returns null when no client is active (a dedicated server, for example) or the owner is missing,
// so callers must handle null.
if(!NetworkClient.active||!owner)return null;
GameObject go=new GameObject("WB World Tilt Hands");
WBWorldTiltVFX vfx=go.AddComponent<WBWorldTiltVFX>();
vfx.body=owner; vfx.block=new MaterialPropertyBlock(); vfx.tint=Tint(owner);
Transform model=owner.modelLocator?owner.modelLocator.modelTransform:null;
if(model){ChildLocator locator=model.GetComponent<ChildLocator>();
// ChildLocator entries are preferred. The scan below includes inactive children and fills only a
// hand the locator left empty, matching bones named exactly Hand.L and Hand.R.
if(locator){vfx.left=locator.FindChild("WorldTiltLeft");vfx.right=locator.FindChild("WorldTiltRight");}
foreach(Transform candidate in model.GetComponentsInChildren<Transform>(true)){if(!vfx.left&&candidate.name=="Hand.L")vfx.left=candidate;if(!vfx.right&&candidate.name=="Hand.R")vfx.right=candidate;}}
// The fingers live on this same object, so Stop and the destruction of this object end them too.
vfx.fingers=go.AddComponent<WBWorldTiltFingers>(); vfx.fingers.Setup(model,vfx.tint,FingerTrailWidth,FingerTrailLife);
return vfx;
}
static Color Tint(CharacterBody owner)
{
Transform model=owner.modelLocator?owner.modelLocator.modelTransform:null;
ModelSkinController controller=model?model.GetComponent<ModelSkinController>():null;
// A skin counts as Prime when PRIME appears, ignoring case, in its asset name or name token. The
// length check covers a skin index past the end of the array.
bool prime=false;if(controller&&controller.skins!=null&&owner.skinIndex<controller.skins.Length){SkinDef skin=controller.skins[owner.skinIndex];if(skin)prime=(skin.name+" "+skin.nameToken).IndexOf("PRIME",System.StringComparison.OrdinalIgnoreCase)>=0;}
// Green for a Prime skin, light blue otherwise.
return prime?new Color(.35f,1f,.65f):new Color(.55f,.85f,1f);
}
static GameObject Sphere(Transform parent,out Renderer renderer)
{
GameObject sphere=GameObject.CreatePrimitive(PrimitiveType.Sphere);
// The collider is disabled at once as well as destroyed, because Destroy takes effect only at the
// end of the frame.
sphere.transform.SetParent(parent,false); Collider collider=sphere.GetComponent<Collider>();collider.enabled=false;Object.Destroy(collider);
renderer=sphere.GetComponent<Renderer>(); renderer.sharedMaterial=material; renderer.shadowCastingMode=ShadowCastingMode.Off; renderer.receiveShadows=false;
return sphere;
}
/// <summary>
/// Stops when the body is destroyed, or when it has a health component that reports it is not
/// alive.
/// </summary>
void LateUpdate(){if(!body||body.healthComponent&&!body.healthComponent.alive)Stop();}
/// <summary>
/// Destruction waits for the trail life plus a margin, so existing trails fade instead of
/// vanishing.
/// </summary>
public void Stop(){if(fingers)fingers.Stop();enabled=false;Destroy(gameObject,FingerTrailLife+.05f);}
public static void Release(CharacterBody owner,Vector3 center,float radius)
{
if(!NetworkClient.active||!owner||!material)return;
Renderer renderer;GameObject sphere=Sphere(null,out renderer);sphere.name="WB World Tilt Fast Shock";
// The disc starts tiny, 0.35 above the impact, and WBWorldTiltShock grows it from there.
sphere.transform.position=center+Vector3.up*.35f;sphere.transform.localScale=Vector3.one*.1f;
sphere.AddComponent<WBWorldTiltShock>().Setup(renderer,Tint(owner),radius,ShockDuration,ShockStrength);
}
public static void GroundRing(Vector3 center,int ring,float width)
{
if(!NetworkClient.active)return;
// Ring n has radius (n+1)·width, so ring 0 sits at width and ring 2 at 3·width.
WBTiltEarthRing.Spawn(center,(ring+1)*width,ring);
}
}
public sealed class WBWorldTiltShock:MonoBehaviour
{
Renderer target;MaterialPropertyBlock block;Color tint;float radius,duration,strength,age;
/// <summary>
/// Duration is floored at 0.05 s. Paint runs immediately, so the first rendered frame already has
/// the tint and scale.
/// </summary>
public void Setup(Renderer renderer,Color color,float maxRadius,float seconds,float opacity){target=renderer;tint=color;radius=maxRadius;duration=Mathf.Max(.05f,seconds);strength=opacity;block=new MaterialPropertyBlock();Paint(0f);}
/// <summary>
/// Destroys itself when finished or when the renderer is gone.
/// </summary>
void Update(){age+=Time.deltaTime;float u=age/duration;if(u>=1f||!target){Object.Destroy(gameObject);return;}Paint(u);}
/// <summary>
/// Diameter grows linearly from 0.1 to twice the radius while the height stays 0.3. Strength fades
/// with (1-u)², so at u = 0.5 it is a quarter of the starting opacity. The block is cleared and
/// reapplied every frame.
/// </summary>
void Paint(float u){float d=Mathf.Lerp(.1f,radius*2f,u);transform.localScale=new Vector3(d,.3f,d);block.Clear();block.SetColor("_Tint",tint);block.SetFloat("_PulseOnly",1f);block.SetFloat("_Tier",0f);block.SetFloat("_ChargeTime",age);block.SetFloat("_Strength",strength*(1f-u)*(1f-u));target.SetPropertyBlock(block);}
}
}
