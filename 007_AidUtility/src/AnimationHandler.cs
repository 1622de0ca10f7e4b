namespace Aid.Utility
{
	//アニメーションの際、ラティオと変化前後を渡すラムダ。
	public delegate T AnimationElementHandler<T>(double timeRatio, T startValue, T endValue);
}
