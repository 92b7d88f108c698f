/*
 * Adds pull-to-refresh behaviour to a scroll view. When a drag ends more than 100 units past a
 * bound and a pullDown or pullUp handler exists, the content springs to 100 units beyond the bound
 * and the handler fires. OnPullActionEnd then springs the content back to targetPos. Init records
 * the in-bounds rest position. OnEnable and OnDisable hook and unhook the scroll, drag-end and
 * restrict events, and GoToHome springs back to that rest position.
 */
using System;
using UnityEngine;

/// <summary>
/// 在单个平面滚动区添加监管器
/// </summary>
public class ScrollviewSupervise : MonoBehaviour {
    #region Member
    public GameObject pullDownTipObj;
    public GameObject pullUpTipObj;
    public UIScrollView scrollView;
    /// <summary>
    /// A null pullDown or pullUp disables its overscroll hold. pulling receives a page index
    /// derived from averageHeight.
    /// </summary>
    public Action pullDown;
    public Action pullUp;
    public Action<int> pulling;

    /// <summary>
    /// 是否激活时过渡到言无尽头
    /// </summary>
    public bool isEnableTranToHome;

    /// <summary>
    /// 是否启动初始化
    /// </summary>
    private bool initDone;

    /// <summary>
    /// 可以滑动的路径的尽头
    /// </summary>
    private Vector3 targetPos = Vector3.zero;
    /// <summary>
    /// 初始位置
    /// </summary>
    private Vector3 initPos = Vector3.zero;
    /// <summary>
    /// 弹簧拉
    /// </summary>
    private SpringPanel _sp;

    /// <summary>
    /// 捕获每屏的理论距离
    /// </summary>
    public float averageHeight = 920.0F;

    //专用变量
    /// <summary>
    /// 是否过渡任务
    /// </summary>
    public bool isTranDoSomething = true;
    #endregion

    #region Init
    void Awake() {
        // Init fails while the scroll view has no panel. In that case it is retried once, 0.5
        // seconds later.
        if (!Init()) {
            Invoke("Init", 0.5f);
        }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    private bool Init() {
        // Repeated calls return at once after the first success.
        if (initDone) return initDone;

        if (scrollView == null) {
            scrollView = GetComponent<UIScrollView>();
        }

        // A SpringPanel is added if missing, so the later GetComponent<SpringPanel>() calls always
        // find one.
        _sp = scrollView.GetComponent<SpringPanel>();
        if (_sp == null) {
            _sp = scrollView.gameObject.AddComponent<SpringPanel>();
        }

        if (!scrollView.panel) return initDone;

        // The constrain offset is how far the content must move to fit inside the panel. Adding it
        // to the current position gives the in-bounds rest position, which is stored as both
        // initPos and targetPos.
        Vector3 temp = scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min, scrollView.bounds.max);
        Vector3 pos = scrollView.transform.localPosition + temp;
        targetPos = pos;
        this.initPos = pos;

        initDone = true;

        return initDone;
    }
    #endregion

    #region 启动关闭
    void OnEnable() {
        // Springing home happens only once Init has succeeded.
        if (initDone && isEnableTranToHome) GoToHome();
        // Subscribing and unsubscribing both depend on isTranDoSomething, so the two stay paired.
        if (!isTranDoSomething) return;

        scrollView.onDragFinished += OnDragFinished;
        scrollView.OnScrolling += OnScroolling;
        scrollView.RestrictAction += RestrictWithinBounds;
    }

    void OnDisable() {
        _sp.enabled = false; //不知道为什么 很多情况下 弹簧会一直动或者动一下突然停止

        if (!isTranDoSomething) return;

        scrollView.onDragFinished -= OnDragFinished;
        scrollView.OnScrolling -= OnScroolling;
        scrollView.RestrictAction -= RestrictWithinBounds;
    }
    #endregion

    /// <summary>
    /// 滑动中
    /// </summary>
    private void OnScroolling() {
        // A tip appears once the overscroll exceeds about 0.32 units (a squared length above 0.1).
        // A positive y offset shows the pull-down tip. Tips are hidden only in MagnitudeSpringEnd.
        Vector3 temp = scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min, scrollView.bounds.max);
        if (temp.sqrMagnitude > 0.1f) {
            if (temp.y > 0) {
                if (pullDownTipObj) pullDownTipObj.SetActive(true);
            } else {
                if (pullUpTipObj) pullUpTipObj.SetActive(true);
            }
        }

        if (pulling != null) {
            // The page index is truncated toward zero. For example, y = 2000 with a height of 920
            // gives 2, and y = -500 gives 0.
            int height = (int)(scrollView.transform.localPosition.y / averageHeight);

            pulling(height);
        }
    }

    /// <summary>
    /// 约束
    /// </summary>
    private void RestrictWithinBounds() {
        scrollView.UpdateScrollbars(true);
        // The offset is taken after the scrollbars update, so it reflects the drag that just
        // ended.
        Vector3 dirranceValue = scrollView.panel.CalculateConstrainOffset(scrollView.bounds.min, scrollView.bounds.max);
        if (dirranceValue.sqrMagnitude > 0.1f) { //还在移动
            // Example: at y = -250 the offset is +250, so the in-bounds y is 0. The content
            // springs to -100 and is held there, and targetPos becomes 0 for OnPullActionEnd.
            if (dirranceValue.y > 100) {
                if (pullDown == null) MagnitudeSpringEnd();
                else {
                    scrollView.SetSpring = false;

                    Vector3 pos = scrollView.transform.localPosition + dirranceValue;
                    targetPos = pos;
                    pos.x = Mathf.Round(pos.x);
                    pos.y = Mathf.Round(pos.y);
                    pos.y -= 100f;
                    SpringPanel.Begin(scrollView.gameObject, pos, 13f).strength = 8f;
                    scrollView.GetComponent<SpringPanel>().onFinished = DownSpringEnd;
                }
            } else if (dirranceValue.y < -100) {
                if (pullUp == null) MagnitudeSpringEnd();
                else {
                    scrollView.SetSpring = false;

                    Vector3 pos = scrollView.transform.localPosition + dirranceValue;
                    targetPos = pos;
                    pos.x = Mathf.Round(pos.x);
                    pos.y = Mathf.Round(pos.y);
                    pos.y += 100f;
                    SpringPanel.Begin(scrollView.gameObject, pos, 13f).strength = 8f;
                    scrollView.GetComponent<SpringPanel>().onFinished = UpSpringEnd;
                }
            } else {
                // An overscroll of up to 100 units in either direction springs straight back into
                // bounds, then ends normally.
                scrollView.SetSpring = false;

                Vector3 pos = scrollView.transform.localPosition + dirranceValue;
                pos.x = Mathf.Round(pos.x);
                pos.y = Mathf.Round(pos.y);
                SpringPanel.Begin(scrollView.gameObject, pos, 13f).strength = 8f;
                scrollView.GetComponent<SpringPanel>().onFinished = MagnitudeSpringEnd;
            }
        } else {
            // When there is no real offset, the end is immediate, which also restores the spring
            // flag.
            MagnitudeSpringEnd();
        }
    }

    private void OnDragFinished() {
        RestrictWithinBounds();
    }

    /// <summary>
    /// If a handler exists, it must call OnPullActionEnd to return the content. Without one, the
    /// content springs back at once.
    /// </summary>
    private void DownSpringEnd() {
        if (pullDown != null) {
            pullDown();
        } else {
            OnPullActionEnd();
        }
    }

    private void UpSpringEnd() {
        if (pullUp != null) {
            pullUp();
        } else {
            OnPullActionEnd();
        }
    }

    /// <summary>
    /// This is the single place that hides the tips and sets the spring flag back to true.
    /// </summary>
    private void MagnitudeSpringEnd() {
        if (pullDownTipObj) pullDownTipObj.SetActive(false);
        if (pullUpTipObj) pullUpTipObj.SetActive(false);
        scrollView.SetSpring = true;
    }

    /// <summary>
    /// 执行完任务后调用，回退
    /// </summary>
    public void OnPullActionEnd() {
        // Returns the content to the bound recorded when the pull started.
        SpringPanel.Begin(scrollView.gameObject, targetPos, 13f).strength = 8f;
        scrollView.GetComponent<SpringPanel>().onFinished = MagnitudeSpringEnd;
    }

    /// <summary>
    /// 言尽于此
    /// </summary>
    public void GoToHome(bool isImplementPullDown) {
        // Passing true simulates a pull-down: the content springs to 100 units below initPos and
        // then DownSpringEnd fires. Passing false just springs to initPos with no completion
        // callback.
        if (!initDone) Init();
        scrollView.SetSpring = false;

        if (isImplementPullDown) {
            targetPos = initPos;
            SpringPanel.Begin(scrollView.gameObject, initPos - new Vector3(0f, 100f, 0f), 13f).strength = 8f;
            if (pullDownTipObj) pullDownTipObj.SetActive(true);
            scrollView.GetComponent<SpringPanel>().onFinished = DownSpringEnd;
        } else {
            targetPos = initPos;
            SpringPanel.Begin(scrollView.gameObject, targetPos, 13f).strength = 8f;
            scrollView.GetComponent<SpringPanel>().onFinished = null;
        }
    }
    /// <summary>
    /// 回归于起点
    /// </summary>
    private void GoToHome() {
        // This overload does not check initDone. OnEnable calls it only after Init has succeeded.
        SpringPanel.Begin(scrollView.gameObject, initPos, 13f).strength = 8f;
    }
}
