/*
 * Shows one cat's detail popup and serves CatPosition as its wait point. For cats in UserCats,
 * show fills the name, rarity art and encounter count and displays an animated cat, reusing a
 * pooled controller when one exists or else loading one and cloning it into the pool. For other
 * cats it clears the text and shows the secret overlay. The back button resets and hides the
 * active animation before closing, and the change button steps it to its next state.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Davinci;
using Davinci.Unity;
using UniRx;
using Object = UnityEngine.Object;

namespace Zalriro
{
    public class PopupCatDetail : MyMonoBehaviour, IWaitPointProvider
    {
        [SerializeField]
        private Text Name;

        [SerializeField]
        private Text Description;

        /// <summary>
        /// This array and the three sprite arrays below are indexed by Rare - 1, so Rare 1 reads
        /// element 0 and Rare must stay between 1 and each array's length.
        /// </summary>
        [SerializeField]
        private Sprite[] RareObjs;

        [SerializeField]
        private Sprite[] RarityFrames;

        [SerializeField]
        private Sprite[] RarityDecorations;

        [SerializeField]
        private Sprite[] RaritySymbols;

        [SerializeField]
        private Image RarityImage;

        [SerializeField]
        private Image RarityFrame;

        [SerializeField]
        private Image RarityDecoration;

        [SerializeField]
        private Image RaritySymbol;

        [SerializeField]
        private Text Count;

        [SerializeField]
        private Image Cat;

        [SerializeField]
        private GameObject CatParent;

        [SerializeField]
        private GameObject CatPosition;

        [SerializeField]
        private GameObject Secret;

        [SerializeField]
        private Button BackButton;

        [SerializeField]
        private Button ChangeAnimationButton;

        /// <summary>
        /// Holds one animation controller per loaded cat type, found by TypeId, so showing the same
        /// cat again skips the load.
        /// </summary>
        private ObjectPool<CatAnimationController> CatPool { get; set; }

        private CatAnimationController ActiveCatAnimationController { get; set; }

        /// <summary>
        /// The cat most recently passed to show; the load callback compares against it to spot
        /// stale loads.
        /// </summary>
        private CatInfo CatInfo { get; set; }

        private void Awake()
        {
            this.CatPool = new ObjectPool<CatAnimationController>();
        }

        // Use this for initialization
        private void Start()
        {
            BackButton.OnClickAsObservable()
                      .Subscribe(_ =>
                      {
                          // resetState runs before hiding, so a controller shown again from the
                          // pool starts from its reset state.
                          if (this.ActiveCatAnimationController != null)
                          {
                              this.ActiveCatAnimationController.resetState();
                              this.ActiveCatAnimationController.gameObject.SetActive(false);
                          }
                          MenuController.Instance.closePopupWindow();
                      })
                      .AddTo(this);

            ChangeAnimationButton.OnClickAsObservable()
                                 .Subscribe(_ =>
                                 {
                                     if (this.ActiveCatAnimationController != null)
                                         this.ActiveCatAnimationController.changeNextState();
                                 })
                                 .AddTo(this);
        }

        public GameObject getWaitPoint()
        {
            return this.CatPosition;
        }

        public void show(CatInfo cat)
        {
            CatInfo = cat;

            // Details fill in only for cats the user owns; any other cat shows the secret overlay.
            if (gv.Instance.UserCats.ContainsKey(cat.Id))
            {
                Name.text = cat.Name;
                Description.text = cat.Description;

                RarityImage.gameObject.SetActive(true);
                RarityImage.sprite = RareObjs[cat.Rare - 1];

                RarityFrame.gameObject.SetActive(true);
                RarityFrame.sprite = RarityFrames[cat.Rare - 1];

                var deco = RarityDecorations[cat.Rare - 1];
                // A null slot in RarityDecorations or RaritySymbols hides that image for the
                // rarity instead of showing an empty sprite.
                RarityDecoration.gameObject.SetActive(deco != null);
                RarityDecoration.sprite = deco;

                var symbol = RaritySymbols[cat.Rare - 1];
                RaritySymbol.gameObject.SetActive(symbol != null);
                RaritySymbol.sprite = symbol;

                // The UserCats value for this id is the encounter count, so a value of 3 shows
                // 出会った数 : 3.
                Count.text = "出会った数 : " + gv.Instance.UserCats[cat.Id];

                // The static Cat image stays hidden, and an animated controller is shown in its
                // place.
                Cat.gameObject.SetActive(false);

                this.Secret.SetActive(false);
                var controller = this.CatPool.find(x => x.TypeId == cat.Id);
                if (controller == null)
                {
                    // When the pool has no match, the controller is loaded, one copy is cloned
                    // into the pool under CatParent, and that copy is found again by TypeId and
                    // placed at CatPosition.
                    CatInfoLoader.loadCatAnimationController(cat.Id)
                                .Subscribe(loaded =>
                                {
                                    this.CatPool.clone(loaded.gameObject, count: 1, parent: this.CatParent);
                                    var newController = this.CatPool.find(x => x.TypeId == cat.Id);
                                    newController.transform.position = CatPosition.transform.position;
                                    // A popup closed or showing another cat by now keeps the
                                    // pooled cat hidden.
                                    if (!this.gameObject.activeSelf || this.CatInfo != cat)
                                        return;
                                    newController.gameObject.SetActive(true);
                                    this.ActiveCatAnimationController = newController;
                                })
                                .AddTo(this);
                }
                else
                {
                    controller.gameObject.SetActive(true);
                    this.ActiveCatAnimationController = controller;
                }
            }
            else
            {
                // The text is cleared and every rarity image hidden so nothing from a previously
                // shown owned cat remains under the secret overlay.
                Name.text = Description.text = Count.text = string.Empty;
                RarityImage.gameObject.SetActive(false);
                RarityFrame.gameObject.SetActive(false);
                RarityDecoration.gameObject.SetActive(false);
                RaritySymbol.gameObject.SetActive(false);
                this.Secret.SetActive(true);
            }
        }
    }
}
