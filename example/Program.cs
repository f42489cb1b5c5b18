// Reads commands, one a line, and plays them: dotnet run --project example < walk.txt
var game = new Example.Game();
string line;
while ((line = System.Console.ReadLine()) != null) game.Run(line);
