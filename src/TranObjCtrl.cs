/*
 * Lets the user move, scale, rotate and tap a placed content object through EasyTouch gestures,
 * with each handler branching on _Type. OnEnable subscribes handlers according to the _Drag,
 * _Zoom, _Rotate and _Trigger switches, and UnsubscribeEvent removes all of them on disable or
 * destroy. A drag keeps deltaPosition, the offset between the touch point and the object, so the
 * object follows the finger without jumping. canDrag blocks dragging once a second finger touches,
 * and a one-touch touch-up restores it. SelectedObj is invoked when a gesture on this object
 * selects it, and SetTrigger installs the tap action.
 */
using UnityEngine;
using HedgehogTeam.EasyTouch;
using System;

public class TranObjCtrl : MonoBehaviour
{

    #region 变量
    public MimiContentType _Type = MimiContentType.Picture;
    public bool _Drag = true;
    public bool _Zoom = true;
    public bool _Rotate = true;
    public bool _PinchWithTrigger = true;
    /// <summary>
    /// Reference scale. Every pinch limit and pinch step is a multiple of it.
    /// </summary>
    public float scaleSizeX = 1f;
    public Camera _RModelCamera;
    public bool _Trigger;
    private Vector3 deltaPosition;
    /// <summary>
    /// Invoked with this GameObject when a drag, pinch, twist or tap selects it.
    /// </summary>
    public Action<GameObject> SelectedObj;
    private Action<GameObject> TriggerAct;
    /// <summary>
    /// RModel drag state: false until the first On_Drag call records the screen depth and offset.
    /// </summary>
    private bool startTouch;
    private Vector3 screenPos;
    private Vector3 offset;
    private Vector3 currentScreenPos;
    private Vector3 currentPos;
    private bool canDrag = true;
    #endregion

    #region 生命周期函数
    /// <summary>
    /// The touch handlers are subscribed regardless of the switches, because they keep canDrag and
    /// deltaPosition current.
    /// </summary>
    void OnEnable()
    {
        //订阅事件
        EasyTouch.On_TouchStart2Fingers += On_TouchStart2Fingers;
        EasyTouch.On_Cancel2Fingers += On_Cancel2Fingers;

        // These three handlers track finger count for canDrag.
        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_TouchDown += On_TouchDown;
        EasyTouch.On_TouchUp += On_TouchUp;

        //移动
        if (_Drag)
        {
            EasyTouch.On_Drag += On_Drag;
            EasyTouch.On_DragStart += On_DragStart;
        }

        //缩放
        if (_Zoom)
        {
            EasyTouch.On_PinchOut += On_PinchOut;
            EasyTouch.On_PinchIn += On_PinchIn;
        }

        //旋转
        if (_Rotate)
        {
            EasyTouch.On_Swipe2Fingers += On_Swipe2Fingers;
            EasyTouch.On_Twist += On_Twist;
        }

        //点击触发
        if (_Trigger)
        {
            EasyTouch.On_SimpleTap += On_SimpleTap;
        }

    }

    void OnDisable()
    {
        UnsubscribeEvent();
    }
    void OnDestroy()
    {
        UnsubscribeEvent();
    }

    private void UnsubscribeEvent()
    {
        //取消订阅
        EasyTouch.On_TouchStart2Fingers -= On_TouchStart2Fingers;
        EasyTouch.On_Cancel2Fingers -= On_Cancel2Fingers;

        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_TouchDown -= On_TouchDown;
        EasyTouch.On_TouchUp -= On_TouchUp;
        //移动（开关可能在订阅后改变，全部取消）
        EasyTouch.On_Drag -= On_Drag;
        EasyTouch.On_DragStart -= On_DragStart;
        //缩放
        EasyTouch.On_PinchOut -= On_PinchOut;
        EasyTouch.On_PinchIn -= On_PinchIn;
        //旋转
        EasyTouch.On_Swipe2Fingers -= On_Swipe2Fingers;
        EasyTouch.On_Twist -= On_Twist;
        //点击触发
        EasyTouch.On_SimpleTap -= On_SimpleTap;
    }
    #endregion

    #region 方法

    /// <summary>
    /// 设置触发器
    /// </summary>
    /// <param name="trigger"></param>
    /// <param name="triggerAct"></param>
    public void SetTrigger(bool trigger, Action<GameObject> triggerAct = null)
    {
        // Unsubscribing first keeps repeated calls from adding On_SimpleTap twice.
        TriggerAct = triggerAct;
        _Trigger = trigger;
        EasyTouch.On_SimpleTap -= On_SimpleTap;
        //未启用时由OnEnable订阅
        if (_Trigger && isActiveAndEnabled)
        {
            EasyTouch.On_SimpleTap += On_SimpleTap;
        }
    }

    /// <summary>
    ///  触摸屏幕开始，2个手指
    /// </summary>
    /// <param name="gesture"></param>
    private void On_TouchStart2Fingers(Gesture gesture)
    {

    }

    /// <summary>
    /// 取消2个指头的手势
    /// </summary>
    /// <param name="gesture"></param>
    private void On_Cancel2Fingers(Gesture gesture)
    {

    }

    /// <summary>
    /// 开始触摸的事件
    /// </summary>
    /// <param name="gesture"></param>
    public void On_TouchStart(Gesture gesture)
    {
        // A second finger disables dragging, so a pinch or twist does not also move the object.
        if (Input.touchCount > 1)
        {
            canDrag = false;
        }
    }

    /// <summary>
    /// 触摸中的事件
    /// </summary>
    /// <param name="gesture"></param>
    public void On_TouchDown(Gesture gesture)
    {
        if (Input.touchCount > 1)
        {
            canDrag = false;
        }
    }

    /// <summary>
    /// 触摸结束的事件
    /// </summary>
    /// <param name="gesture"></param>
    public void On_TouchUp(Gesture gesture)
    {
        // When exactly one touch is reported, dragging is re-enabled and deltaPosition is
        // re-anchored to this touch point. A continuing drag then does not jump.
        if (Input.touchCount == 1)
        {
            canDrag = true;
            Vector3 start = gesture.GetTouchToWordlPoint(5);
            deltaPosition = start - transform.position;
        }
    }

    /// <summary>
    /// 开始移动
    /// </summary>
    /// <param name="gesture"></param>
    void On_DragStart(Gesture gesture)
    {
        // Returns before any type-specific work while several fingers are down or dragging is off.
        if (Input.touchCount > 1)
        {
            return;
        }
        if (!_Drag || !canDrag)
        {
            return;
        }
        switch (_Type)
        {
            case MimiContentType.ARPicture:
            case MimiContentType.Video:
            case MimiContentType.CarveImage:
                // For these types the gesture picks a child of this object. The parent check
                // decides, and the whole object then moves.
                if (gesture.pickObject.transform.parent == transform)
                {
                    Vector3 start = gesture.GetTouchToWordlPoint(5);
                    deltaPosition = start - transform.position;
                }
                break;
            case MimiContentType.RModel:
                if (gesture.pickObject == gameObject)
                {
                    // Only resets startTouch. The next On_Drag call then captures depth and offset
                    // through _RModelCamera.
                    startTouch = false;
                }
                break;
            default:
                if (gesture.pickObject == gameObject)
                {
                    if (SelectedObj != null)
                    {
                        SelectedObj(gameObject);
                    }
                    Vector3 start = gesture.GetTouchToWordlPoint(5);
                    deltaPosition = start - transform.position;
                }
                break;
        }
    }
    /// <summary>
    /// 移动
    /// </summary>
    /// <param name="gesture"></param>
    void On_Drag(Gesture gesture)
    {
        // Uses the same finger-count and switch guards as On_DragStart.
        if (Input.touchCount > 1)
        {
            return;
        }
        if (!_Drag || !canDrag)
        {
            return;
        }
        switch (_Type)
        {
            case MimiContentType.ARPicture:
            case MimiContentType.Video:
            case MimiContentType.CarveImage:
                if (gesture.pickObject.transform.parent == transform)
                {
                    Vector3 current = gesture.GetTouchToWordlPoint(5);
                    // current − deltaPosition keeps the grab offset. Example: grabbed 0.2 right of
                    // the centre, the centre stays 0.2 left of the finger.
                    transform.position = current - deltaPosition;
                }
                break;
            case MimiContentType.RModel:
                if (gesture.pickObject == gameObject)
                {
                    if (!startTouch)
                    {
                        // The first call keeps the model's screen depth and its offset from the
                        // pointer. Later calls project the pointer at that depth and add the
                        // offset, so the model follows the pointer at constant depth. These calls
                        // read Input.mousePosition rather than the gesture's position.
                        screenPos = _RModelCamera.WorldToScreenPoint(gesture.pickObject.transform.position);
                        offset = gesture.pickObject.transform.position - _RModelCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
                        startTouch = true;
                    }
                    else
                    {
                        currentScreenPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z);
                        currentPos = _RModelCamera.ScreenToWorldPoint(currentScreenPos) + offset;
                        gesture.pickObject.transform.position = currentPos;
                    }
                }
                break;
            default:
                if (gesture.pickObject == gameObject)
                {
                    Vector3 current = gesture.GetTouchToWordlPoint(5);
                    transform.position = current - deltaPosition;
                }
                break;
        }
    }

    /// <summary>
    /// 2个手指向内
    /// </summary>
    /// <param name="gesture"></param>
    void On_PinchIn(Gesture gesture)
    {
        // Shrinking stops below a floor, but the floor is checked before each step, so the last
        // step can go slightly under it.
        if (!_Zoom)
        {
            return;
        }
        switch (_Type)
        {
            case MimiContentType.ARPicture:
            case MimiContentType.Video:
            case MimiContentType.CarveImage:
                if (gesture.pickObject && gesture.pickObject.transform.parent == transform)
                {
                    Vector3 scale = transform.localScale;
                    // The floor is half of scaleSizeX here. Example with scaleSizeX 1: at 0.52 the
                    // step still applies; at 0.49 it stops.
                    if (scale.x < scaleSizeX * 0.5f)
                    {
                        return;
                    }
                    // The step grows with frame time and pinch distance. Example: deltaTime 0.02,
                    // deltaPinch 10 and scaleSizeX 1 give 0.02 per call.
                    float addScale = Time.deltaTime * gesture.deltaPinch * scaleSizeX * 0.1f;
                    transform.localScale = new Vector3(scale.x - addScale, scale.y - addScale, scale.z - addScale);
                }
                break;
            default:
                // When true, only a pinch that picks this object scales it. When false, any pinch
                // selects and scales it.
                if (_PinchWithTrigger)
                {
                    if (gesture.pickObject == gameObject)
                    {
                        if (SelectedObj != null)
                        {
                            SelectedObj(gameObject);
                        }
                        Vector3 scale = transform.localScale;
                        // The other types stop shrinking at 0.8 times scaleSizeX instead of 0.5.
                        if (scale.x < scaleSizeX * 0.8f)
                        {
                            return;
                        }
                        float addScale = Time.deltaTime * gesture.deltaPinch * scaleSizeX * 0.1f;
                        transform.localScale = new Vector3(scale.x - addScale, scale.y - addScale, scale.z - addScale);
                    }
                }
                else
                {
                    if (SelectedObj != null)
                    {
                        SelectedObj(gameObject);
                    }
                    Vector3 scale = transform.localScale;
                    if (scale.x < scaleSizeX * 0.8f)
                    {
                        return;
                    }
                    float addScale = Time.deltaTime * gesture.deltaPinch * scaleSizeX * 0.1f;
                    transform.localScale = new Vector3(scale.x - addScale, scale.y - addScale, scale.z - addScale);
                }
                break;
        }
    }

    /// <summary>
    /// 2个手指向外
    /// </summary>
    /// <param name="gesture"></param>
    void On_PinchOut(Gesture gesture)
    {
        // Growing uses twice the shrink factor, so the same pinch enlarges faster than it shrinks.
        if (!_Zoom)
        {
            return;
        }
        switch (_Type)
        {
            case MimiContentType.ARPicture:
            case MimiContentType.Video:
                if (gesture.pickObject && gesture.pickObject.transform.parent == transform)
                {
                    Vector3 scale = transform.localScale;
                    // These two types have no upper limit. Example: 0.02 · 10 · 1 · 0.2 gives
                    // +0.04 per call.
                    float addScale = Time.deltaTime * gesture.deltaPinch * scaleSizeX * 0.2f;
                    transform.localScale = new Vector3(scale.x + addScale, scale.y + addScale, scale.z + addScale);
                }
                break;
            case MimiContentType.CarveImage:
                if (gesture.pickObject && gesture.pickObject.transform.parent == transform)
                {
                    Vector3 scale = transform.localScale;
                    // Growth stops above 1.5 times scaleSizeX. Like the shrink floor, the cap is
                    // checked before the step.
                    if (scale.x > scaleSizeX * 1.5f)
                    {
                        return;
                    }
                    float addScale = Time.deltaTime * gesture.deltaPinch * scaleSizeX * 0.2f;
                    transform.localScale = new Vector3(scale.x + addScale, scale.y + addScale, scale.z + addScale);
                }
                break;
            case MimiContentType.Model:
            case MimiContentType.RModel:
                if (gesture.pickObject == gameObject)
                {
                    Vector3 scale = transform.localScale;
                    if (scale.x > scaleSizeX * 1.5f)
                    {
                        return;
                    }
                    float addScale = Time.deltaTime * gesture.deltaPinch * scaleSizeX * 0.2f;
                    transform.localScale = new Vector3(scale.x + addScale, scale.y + addScale, scale.z + addScale);
                }
                break;
            default:
                // The default branch has no upper limit and follows the same _PinchWithTrigger
                // rule as On_PinchIn.
                if (_PinchWithTrigger)
                {
                    if (gesture.pickObject == gameObject)
                    {
                        if (SelectedObj != null)
                        {
                            SelectedObj(gameObject);
                        }
                        Vector3 scale = transform.localScale;
                        float addScale = Time.deltaTime * gesture.deltaPinch * scaleSizeX * 0.2f;
                        transform.localScale = new Vector3(scale.x + addScale, scale.y + addScale, scale.z + addScale);
                    }
                }
                else
                {
                    if (SelectedObj != null)
                    {
                        SelectedObj(gameObject);
                    }
                    Vector3 scale = transform.localScale;
                    float addScale = Time.deltaTime * gesture.deltaPinch * scaleSizeX * 0.2f;
                    transform.localScale = new Vector3(scale.x + addScale, scale.y + addScale, scale.z + addScale);
                }
                break;
        }
    }

    /// <summary>
    /// 2指扭动的事件
    /// </summary>
    /// <param name="gesture"></param>
    void On_Twist(Gesture gesture)
    {
        // Twisting leaves Model, RModel and CarveImage unchanged. Any other type rotates about its
        // local z axis by the twist angle when the gesture picks this object.
        if (!_Rotate)
        {
            return;
        }
        switch (_Type)
        {
            case MimiContentType.Model:
            case MimiContentType.RModel:
            case MimiContentType.CarveImage:
                break;
            default:
                if (gesture.pickObject == gameObject)
                {
                    if (SelectedObj != null)
                    {
                        SelectedObj(gameObject);
                    }
                    transform.Rotate(new Vector3(0, 0, gesture.twistAngle));
                }
                break;
        }
    }

    /// <summary>
    /// 双指触摸移动
    /// </summary>
    void On_Swipe2Fingers(Gesture gesture)
    {
        // Only Model and RModel respond. The object rotates about the main camera's right and up
        // axes.
        if (!_Rotate)
        {
            return;
        }
        switch (_Type)
        {
            case MimiContentType.Model:
            case MimiContentType.RModel:
                // Only the normalized swipe direction is used, so the turn per call is at most 0.1
                // on each axis whatever the swipe length. The object need not be picked, and the
                // axes come from Camera.main, not _RModelCamera.
                transform.RotateAround(Camera.main.transform.right, gesture.swipeVector.normalized.y * 0.10f);
                transform.RotateAround(Camera.main.transform.up, -gesture.swipeVector.normalized.x * 0.10f);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 触发方法
    /// </summary>
    /// <param name="gesture"></param>
    void On_SimpleTap(Gesture gesture)
    {
        // Tapping Model types plays the next animation. ARVideo and CarveImage react only to a tap
        // on the child named videomanger. Audio types call OnPlayAudioBtnClicked. Any other type
        // selects the object and then calls TriggerAct.
        switch (_Type)
        {
            case MimiContentType.Model:
            case MimiContentType.RModel:
                if (gesture.pickObject == gameObject)
                {
                    GetComponent<Model_Controller>().PlayNextAnimation();
                }
                break;
            case MimiContentType.ARVideo:
            case MimiContentType.CarveImage:
                // The tap is compared with the child found by name, so that child must be named
                // videomanger.
                if (gesture.pickObject == transform.FindChild("videomanger").gameObject)
                {
                    GetComponent<TrackDataController>().OnVideoTrigger();
                }
                break;
            case MimiContentType.ABAudio:
            case MimiContentType.Audio:
            case MimiContentType.Mp3Audio:
                if (gesture.pickObject == gameObject)
                {
                    GetComponent<TrackDataController>().OnPlayAudioBtnClicked();
                }
                break;
            default:
                if (gesture.pickObject == gameObject)
                {
                    if (SelectedObj != null)
                    {
                        SelectedObj(gameObject);
                    }
                    if (TriggerAct != null)
                    {
                        TriggerAct(gameObject);
                    }
                }
                break;
        }
    }
    #endregion

}
