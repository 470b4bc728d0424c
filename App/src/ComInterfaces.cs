/// <summary>
/// Disc-recording COM types that the interop declarations (IDiscInfo, IFileItem,
/// IRecorderSettings) pass along but whose members nothing calls.
/// </summary>
public interface IFileList { }

public interface IDataSource { }

public interface IDisplayNameProvider { }

public interface IStreamSource { }

public interface IPropertyReader { }

public interface IFileInfo { }

public enum RequestKey { }
