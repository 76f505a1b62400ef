/*
 * Starts two endless yoyo tweens, each moving a cube by (-2,2,0) over one second, once through
 * DOMove and once through DOTween.To with a getter and setter.
 */
using UnityEngine;
using DG.Tweening;

public class Basics : MonoBehaviour {
 
    public Transform cubeA;
    public Transform cubeB;
 
    void Start() {
        DG.Tweening.DOTween.Init(false, true, DG.Tweening.LogBehaviour.ErrorsOnly);
        cubeA.DOMove (new Vector3 (-2, 2, 0), 1).SetRelative ().SetLoops (-1, DG.Tweening.LoopType.Yoyo);
 
        DG.Tweening.DOTween.To(()=> cubeB.position, x=> cubeB.position = x, new Vector3(-2,2,0), 1).SetRelative().SetLoops(-1, DG.Tweening.LoopType.Yoyo);
    }

}
