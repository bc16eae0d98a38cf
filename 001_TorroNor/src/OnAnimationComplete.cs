// The framework's callback for a game item's finished animation.
public delegate void OnAnimationComplete();
