// Stand-in for SRDebugger's options change delegate: the type of SROptions.PropertyChanged.
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
