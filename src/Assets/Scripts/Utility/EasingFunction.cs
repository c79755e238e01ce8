// An easing curve: maps animation progress t in [0,1] to eased progress (see Easing).
public delegate float EasingFunction(float t);
